// Stand-in for Yarn Spinner's YarnProject and compiler (Yarn Spinner): a .yarn script parsed into nodes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;

namespace Yarn.Markup
{
    public readonly struct MarkupParseResult
    {
        public MarkupParseResult(string text) => Text = text;

        public string Text { get; }
    }
}

namespace Yarn
{
    // A parsed script. Nodes: "title: Name" headers (other lines before "---" are skipped), "---", body,
    // "===". Body lines: "Speaker: text #tag1 #tag2" (speaker optional), option groups of "-> text #tags"
    // with their lines indented below (by spaces).
    internal sealed class Program
    {
        // A line, or an option group (Options set) whose options are lines with a Body.
        internal sealed class Step
        {
            public string Id;
            public string Speaker;
            public string Text;
            public string[] Tags;
            public List<Step> Options;
            public List<Step> Body;
        }

        public readonly Dictionary<string, List<Step>> Nodes = new();
        public readonly List<string> NodeNames = new();

        public static Program Parse(string source)
        {
            var program = new Program();
            string[] lines = source.Replace("\r", "").Split('\n');
            int i = 0;
            while (i < lines.Length)
            {
                string title = null;
                for (; i < lines.Length && lines[i].Trim() != "---"; i++)
                {
                    if (lines[i].Trim().StartsWith("title:", StringComparison.Ordinal))
                    {
                        title = lines[i].Trim().Substring(6).Trim();
                    }
                }
                if (i++ >= lines.Length)
                {
                    break;
                }
                if (string.IsNullOrEmpty(title) || program.Nodes.ContainsKey(title))
                {
                    throw new FormatException($"Yarn node before line {i} has no title or a duplicate one: '{title}'.");
                }
                int end = Array.FindIndex(lines, i, l => l.Trim() == "===");
                string[] body = lines[i..(end < 0 ? lines.Length : end)];
                int position = 0;
                program.Nodes.Add(title, program.ParseBlock(title, body, ref position, 0));
                program.NodeNames.Add(title);
                i = end < 0 ? lines.Length : end + 1;
            }
            return program;
        }

        private List<Step> ParseBlock(string node, string[] lines, ref int i, int indent)
        {
            var steps = new List<Step>();
            Step group = null;
            while (i < lines.Length)
            {
                string text = lines[i].Trim();
                int level = lines[i].TakeWhile(char.IsWhiteSpace).Count();
                if (text.Length == 0)
                {
                    i++;
                    continue;
                }
                if (level < indent)
                {
                    break;
                }
                i++;
                if (text.StartsWith("->", StringComparison.Ordinal))
                {
                    if (group == null)
                    {
                        group = new Step { Options = new List<Step>() };
                        steps.Add(group);
                    }
                    Step option = ParseLine(node, text.Substring(2), i);
                    option.Body = ParseBlock(node, lines, ref i, level + 1);
                    group.Options.Add(option);
                    continue;
                }
                group = null;
                // Every line that is not an option becomes a spoken line here, so commands written
                // in <<...>>, which Yarn Spinner runs instead of passing to presenters, reach the
                // presenters as text.
                steps.Add(ParseLine(node, text, i));
            }
            return steps;
        }

        private static Step ParseLine(string node, string text, int lineNumber)
        {
            int hash = Enumerable.Range(0, text.Length)
                .FirstOrDefault(k => text[k] == '#' && (k == 0 || char.IsWhiteSpace(text[k - 1])), -1);
            string body = (hash < 0 ? text : text[..hash]).Trim();
            string[] tags = hash < 0
                ? Array.Empty<string>()
                : text[hash..].Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(t => t.TrimStart('#')).ToArray();
            int colon = body.IndexOf(':');
            // The ID is built from node name and line position; a #line: tag only lands in Tags
            // here, while in Yarn Spinner such a tag becomes the line's ID.
            return new Step
            {
                Id = $"line:{node}-{lineNumber}",
                Speaker = colon > 0 ? body[..colon].Trim() : null,
                Text = body,
                Tags = tags
            };
        }
    }
}

namespace Yarn.Unity
{
    // Made by the ".yarn" Resources loader (e.g. Resources/Dialogues/Story.yarn is the asset
    // "Dialogues/Story"); compiledYarnProgram holds the script's UTF-8 bytes.
    public sealed class YarnProject : ScriptableObject
    {
        public byte[] compiledYarnProgram;
        [NonSerialized] private Program _program;

        public string[] NodeNames => Program.NodeNames.ToArray();

        internal Program Program => _program ??= Program.Parse(Encoding.UTF8.GetString(compiledYarnProgram ?? Array.Empty<byte>()));

        [ModuleInitializer]
        internal static void Register()
        {
            UnityEngine.Resources.RegisterLoader(".yarn", (text, path) =>
            {
                var project = CreateInstance<YarnProject>();
                project.name = Path.GetFileName(path);
                project.compiledYarnProgram = Encoding.UTF8.GetBytes(text);
                project._program = Yarn.Program.Parse(text);
                return project;
            });
        }
    }
}
