/*
 * Plain data holders: NavigationInfo bundles a navigation request's context, target, parent,
 * command and close callback; PathStringInfo wraps one string.
 */
using System;
using Matrix.Shared.Interfaces;

namespace Matrix.Shared.ViewModels
{
    public class NavigationInfo : IView
    {

        public object Context { get; set; }

        public object NavigationTarget { get; set; }
        public object NavigationParent { get; set; }
        public Commands Command { get; set; }
        public Action OnCloseAction { get; set; }


    }

    public class PathStringInfo
    {

        public string Value { get; set; }

    }
}
