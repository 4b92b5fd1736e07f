/*
 * A toggle button that keeps the :checked and :unchecked pseudo-classes in step with IsChecked. It
 * also pushes the text it should show through a subject: OnText, OffText, or the Content's string.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using System;
using System.Reactive.Subjects;

namespace ZenveNo.Windows.Controls
{
    public class BooleanSwitch : ToggleButton
    {
        public static readonly StyledProperty<string> OffTextProperty = AvaloniaProperty.Register<BooleanSwitch, string>(nameof(OffText), "Off");

        public static readonly StyledProperty<string> OnTextProperty = AvaloniaProperty.Register<BooleanSwitch, string>(nameof(OnText), "On");

        private Subject<string> currentContent = new Subject<string>();

        public string OffText
        {
            get => GetValue(OffTextProperty);
            set => SetValue(OffTextProperty, value);
        }

        public string OnText
        {
            get => GetValue(OnTextProperty);
            set => SetValue(OnTextProperty, value);
        }

        public BooleanSwitch()
        {
            // GetObservable emits the current value when subscribed, so the pseudo-classes are
            // already set during construction. currentContent exists by then because field
            // initialisers run first.
            this.GetObservable(IsCheckedProperty).Subscribe(value =>
            {
                PseudoClasses.Set(":checked", value ?? false);
                // A null IsChecked gives :checked false and :unchecked true, because !null is null
                // and ?? true applies. In that case OffText is pushed.
                PseudoClasses.Set(":unchecked", !value ?? true);

                currentContent.OnNext(value == true ? OnText : OffText);
            });

            this.GetObservable(ContentProperty).Subscribe(value => currentContent.OnNext(value?.ToString()));
        }
    }
}
