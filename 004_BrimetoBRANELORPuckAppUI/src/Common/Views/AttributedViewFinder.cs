/*
 * Maps a view type to its view model through its MvxViewFor attribute. Abstract types, open
 * generic definitions and types without the attribute give null.
 */
using System;
using System.Reflection;
using MvvmCross.ViewModels;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.Views
{
    public class AttributedViewFinder : IMvxViewModelTypeFinder
    {
        public Type FindTypeOrNull(Type candidateType)
        {
            if (candidateType.IsAbstract || candidateType.IsGenericTypeDefinition)
                return null;

            var attribute = candidateType.GetCustomAttribute<MvxViewForAttribute>();
            if (attribute == null)
                return null;

            return attribute.ViewModel;
        }
    }
}
