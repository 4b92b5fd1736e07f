/*
 * XAML markup extension that returns translated text. The constructor keeps the message key, and
 * ProvideValue takes the parser's root object, uses its ToString as the context name, and returns
 * Translator.GetText for the key and that context. Any exception is logged, and the extension then
 * returns the literal "error".
 */
using Avalonia.Markup.Xaml;
using System;
using NLog;

namespace ZenveNo.translatorExtension {
    public class TranslatorExtension : MarkupExtension {
        private static Logger logger = LogManager.GetLogger("Translator");

        private string message;

        public TranslatorExtension(string message) {
            this.message = message;
        }

        public override object ProvideValue(IServiceProvider serviceProvider) {
            try {
                IRootObjectProvider rootProvider = (IRootObjectProvider)serviceProvider.GetService(typeof(IRootObjectProvider));
                // Unless the root type overrides ToString, this yields the type's full name. A
                // missing IRootObjectProvider leaves rootProvider null, and the resulting
                // exception is caught below.
                string classWindow = rootProvider.RootObject.ToString();

                return Translator.GetText(this.message, classWindow);
            }
            catch (Exception e) {
                logger.Error(e, "TranslatorExtension error");
                return "error";
            }
        }
    }
}
