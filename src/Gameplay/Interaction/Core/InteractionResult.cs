/*
 * Immutable outcome of an interaction step: a status plus a message, built only through the four
 * factory methods.
 */
namespace _Project.Develop.Runtime.Gameplay.Interaction.Core
{
    public readonly struct InteractionResult
    {
        public InteractionStatus Status { get; }
        public string Message { get; }
        /// <summary>
        /// Only Succeeded counts; Unavailable, Rejected and Failed all return false.
        /// </summary>
        public bool IsSuccess => Status == InteractionStatus.Succeeded;

        private InteractionResult(InteractionStatus status, string message)
        {
            Status = status;
            // A null message becomes empty, so results built by these factories never carry a null
            // Message.
            Message = message ?? string.Empty;
        }
        public static InteractionResult Success()
        {
            return new InteractionResult(InteractionStatus.Succeeded, string.Empty);
        }

        public static InteractionResult Unavailable(string message)
        {
            return new InteractionResult(InteractionStatus.Unavailable, message);
        }

        public static InteractionResult Rejected(string message)
        {
            return new InteractionResult(InteractionStatus.Rejected, message);
        }

        public static InteractionResult Failed(string message)
        {
            return new InteractionResult(InteractionStatus.Failed, message);
        }
    }
}
