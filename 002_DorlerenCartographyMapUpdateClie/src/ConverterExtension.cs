using System;
using System.Windows.Markup;

namespace Dorleren.Cartography.MapUpdate.Client.renu
{
    /// <summary>
    /// Converter markup extension
    /// 
    /// This allows you to do this in XAML:
    /// {my:Converter VisibilityToBoolean}
    /// </summary>
    public class ConverterExtension : MarkupExtension
    {
        /// <summary>
        /// Specifies Converter of the converter to load. 
        /// (instead of using this struct syntax: {my:Converter Key=ExampleConverter})
        /// </summary>
        [System.ComponentModel.DefaultValue("")]
        public string Key
        {
            get; set;
        }

        ///<summary> 
        /// Initializes a new instance of the ConverterExtension class. 
        /// The Converter constructor template is derived from the defaultValue parameter. 
        /// Convention asserts that the template is of this form: "my:AttributeName". 
        /// Cumulatively: "{my:Converter AttributeName}"
        /// </summary> 
        ///<param name="key">Results in the construction of "{my:Converter Key=defaultValue}" </param> 
        public ConverterExtension(string key)
        {
            Key = key;
        }

        /// <summary> 
        /// Provides the value for this converter
        /// </summary> 
        /// <param name="serviceProvider">Services</param>
        /// <returns>Value of this converter</returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Key "VisibilityToBoolean" resolves to the type
            // Converters.VisibilityToBooleanConverter in this namespace.
            string typeStr = string.Format("Dorleren.Cartography.MapUpdate.Client.renu.Converters.{0}Converter", Key);
            // Type.GetType with no assembly name searches only the calling assembly and mscorlib,
            // and returns null on a miss, which throws on the next line.
            Type type = Type.GetType(typeStr);
            System.Reflection.PropertyInfo instanceProperty = type.GetProperty("Instance");
            // Reads a static Instance property, so each converter is shared rather than created
            // once per use.
            return instanceProperty.GetValue(type, null);
        }
    }
}
