/*
 * Derives a page type name from a page model type by text substitution.
 */
using System;

using FreshMvvm;

namespace TripUpload
{
    public class MyFreshPageModelMapper : IFreshPageModelMapper
    {
        public string GetPageTypeName(Type pageModelType)
        {            
            // ViewModels is replaced before ViewModel, so a ViewModels namespace becomes Views
            // rather than Pages.
            return pageModelType.AssemblyQualifiedName.Replace("ViewModels", "Views").Replace("PageModel", "Page").Replace("ViewModel", "Page");
        }
    }
}
