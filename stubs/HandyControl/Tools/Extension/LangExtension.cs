// Stand-in for the HandyControl library, which is not served here.

using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace HandyControl.Tools.Extension
{
    /// <summary>
    /// A text by key: <c>{hc:Lang Key=Name, Source={x:Static p:TextProvider.Instance}}</c> binds to
    /// the property <c>Name</c> of <see cref="Source"/> (one way), so the text follows the provider
    /// when it raises PropertyChanged on a language change. Without a Source the key itself is the
    /// text (this stand-in carries no texts of its own).
    /// </summary>
    [MarkupExtensionReturnType(typeof(object))]
    public class LangExtension : MarkupExtension
    {
        public LangExtension()
        {
        }

        public LangExtension(object key)
        {
            Key = key;
        }

        /// <summary>The text's name: a property of <see cref="Source"/>.</summary>
        [ConstructorArgument("key")]
        public object Key { get; set; }

        /// <summary>The object holding the texts as properties.</summary>
        public object Source { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var key = Key?.ToString();
            if (string.IsNullOrEmpty(key))
            {
                return string.Empty;
            }

            if (Source == null)
            {
                return key;
            }

            var binding = new Binding(key)
            {
                Source = Source,
                Mode = BindingMode.OneWay,
            };
            return binding.ProvideValue(serviceProvider);
        }
    }
}
