using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

using Dorleren.Cartography.MapUpdate.Client.renu.Properties;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Client.renu
{
    /// <summary>
    /// Resource Key markup extension
    /// 
    /// This allows you to do this in XAML:
    /// {x:Static MyStaticResource}
    /// instead of this:
    /// {DynamicResource MyStaticResource} 
    /// </summary>
    public class ResourceExtension : MarkupExtension
    {
        /// <summary>
        /// Specifies path of the resource to load. 
        /// (instead of using this struct syntax: {x:Resource Path=MyStaticResource})
        /// </summary>
        [System.ComponentModel.DefaultValue("")]
        public string Path
        {
            get; set;
        }

        /// <summary> 
        /// functions as the C# connector to the "Path=" attribute inside the {x:Resource} tag. 
        /// </summary> 
        /// <param name="path">Attribute value. </param> 
        public ResourceExtension(string path)
        {
            Path = path;
        }

        /// <summary> 
        /// Provides the static value from the managed resources (Resources.designer.cs). 
        /// If a specific culture is not provided, falls back to your current culture, 
        /// as determined by Windows or the *.exe.config file. 
        /// If a requested resource is not available for your current culture, falls back to your resources.resx.
        /// </summary> 
        /// <param name="serviceProvider">Service</param> 
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Looks up the current UI culture and falls back to the neutral resources; a null
            // result only raises the assertion.
            var osLanguage = Properties.Resources.ResourceManager.GetObject(Path);
            GAssert.IsNotNull(() => osLanguage, "No resource found for path: {0}", Path);

            //Convert resource to binding to evaluate at runtime
            var serviceData = serviceProvider.GetService(typeof(IProvideValueTarget));
            // The target can be missing, for example in templates, and then the dereference below
            // throws.
            var target = serviceData as IProvideValueTarget;
            object targetProperty = target.TargetProperty;
            PropertyInfo propertyInfo = targetProperty as PropertyInfo;
            DependencyProperty dependencyProperty = targetProperty as DependencyProperty;
            // When the target property itself takes a binding, the value has to be wrapped in one,
            // because a raw string cannot be assigned there.
            var dependency = ((propertyInfo != null) && typeof(BindingBase).IsAssignableFrom(propertyInfo.PropertyType)) || 
                ((dependencyProperty != null) && typeof(BindingBase).IsAssignableFrom(dependencyProperty.PropertyType));
            if (!dependency)
            {
                return osLanguage;
            }

            return new Binding() { Source = osLanguage };
        }
    }
}
