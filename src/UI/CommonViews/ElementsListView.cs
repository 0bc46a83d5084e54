/*
 * Keeps a list of child views and moves them under one container transform as they are added.
 * Removing a view detaches it from the container and drops it from the list without destroying it.
 */
using System.Collections.Generic;
using _Project.Develop.Runtime.UI.Core;
using UnityEngine;

namespace _Project.Develop.Runtime.UI.CommonViews
{
    public class ElementsListView<TElement> : MonoBehaviour, IView
        where TElement : MonoBehaviour, IView
    {
        [SerializeField] private Transform _parent;
    
        private List<TElement> _elements = new();
        public IReadOnlyList<TElement> Elements => _elements;

        public void Add(TElement element)
        {
            element.transform.SetParent(_parent); 
            _elements.Add(element);
        }

        public void Remove(TElement element)
        {
            // Passing null moves the element to the scene root, so it leaves the list's layout but
            // stays alive.
            element.transform.SetParent(null);
            _elements.Remove(element);
        }
    }
}
