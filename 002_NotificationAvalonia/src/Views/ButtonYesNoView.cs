/*
 * Builds in code a 20-pixel-high row of gray Yes and No buttons, separated by a fixed 25-pixel
 * gap, whose commands bind to ClickYes and ClickNo on the data context.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Metadata;
using Avalonia.Input;
using Avalonia.Styling;
using Avalonia.Markup.Xaml;
using Avalonia.Animation.Easings;
using Avalonia.Media;
using Avalonia.Data;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Notification.Avalonia.ViewModel;

namespace Notification.Avalonia.Views
{
    public class ButtonYesNoView : ReactiveUserControl<ButtonYesNoViewModel>
    {
        public ButtonYesNoView()
        {
            this.WhenActivated(disposables => { });
            InitializeComponent();
        }

        void InitializeComponent()
        {
            this.MaxHeight = 20; this.Height= 20;
            Styles.Add(new Style(s => s.OfType<Button>().Class("sbutton"))
            {
                Setters =
                {
                    new Setter { Property = TemplatedControl.BorderThicknessProperty,Value=Thickness.Parse("0")},
                    new Setter { Property=TemplatedControl.ForegroundProperty,Value=Brush.Parse("White")},
                    new Setter { Property =TemplatedControl.FontWeightProperty,Value = FontWeight.Bold}
                }
            });
            Styles.Add(new Style(s => s.OfType<Button>().Class("sbutton").Class("gray"))
            {
                Setters =
                {
                    new Setter { Property =TemplatedControl.BackgroundProperty,Value=Brush.Parse("#687585")},
                }
            });
            Styles.Add(new Style(s => s.OfType<Button>().Class("sbutton").Class("blue"))
            {
                Setters =
                {
                    new Setter { Property = TemplatedControl.BorderThicknessProperty,Value=Thickness.Parse("0.1")},
                    new Setter { Property=TemplatedControl.BackgroundProperty,Value=Brush.Parse("#FF2A88BC")}
                }
            });
            Styles.Add(new Style(s => s.OfType<Button>().Class("sbutton").Class("black"))
            {
                Setters =
                {
                    new Setter { Property = TemplatedControl.BackgroundProperty,Value=Brush.Parse("#262e39")},
                    new Setter { Property=TemplatedControl.ForegroundProperty,Value=Brush.Parse("#76818f")}
                }
            });
            Styles.Add(new Style(s => s.OfType<Button>().Class("sbutton").Class("gray").Class(":pressed").Template().OfType<ContentPresenter>())
            {
                Setters =
                {
                    new Setter { Property =ContentPresenter.BackgroundProperty,Value=Brush.Parse("#687585")},
                }
            });
            Styles.Add(new Style(s => s.OfType<Button>().Class("sbutton").Class("blue").Class(":pressed").Template().OfType<ContentPresenter>())
            {
                Setters =
                {
                    new Setter { Property =ContentPresenter.BackgroundProperty,Value=Brush.Parse("#FF2A88BC")}
                }
            });
            Styles.Add(new Style(s => s.OfType<Button>().Class("sbutton").Class("black").Class(":pressed").Template().OfType<ContentPresenter>())
            {
                Setters =
                {
                    new Setter { Property =ContentPresenter.BackgroundProperty,Value=Brush.Parse("#262e39")}
                }
            });
            Styles.Add(new Style(s => s.OfType<Button>().Class("sbutton").Class(":pointerover"))
            {
                Setters =
                {
                    new Setter { Property=Visual.OpacityProperty,Value=0.8}
                }
            });
            Styles.Add(new Style(s => s.OfType<Button>().Class("sbutton").Class(":pressed"))
            {
                Setters =
                {
                    new Setter { Property=Visual.OpacityProperty,Value=0.65}
                }
            });
            Styles.Add(new Style(s => s.OfType<Button>().Class("sbutton").PropertyEquals(InputElement.IsEnabledProperty, false))
            {
                Setters =
                {
                    new Setter { Property=Visual.OpacityProperty,Value=0.65}
                }
            });

          
            this.Content= (new Grid() { 
                ColumnDefinitions = { new ColumnDefinition() { Width = GridLength.Parse("*") },new ColumnDefinition() { Width = GridLength.Parse("25") },new ColumnDefinition() { Width = GridLength.Parse("*") }, },
                Children =
                {
                   new Button()
                   {
                       Classes = { "sbutton", "gray" },
                       [Grid.ColumnProperty]=0,
                       Content = "Yes",Padding = Thickness.Parse("0,0,0,0"),
                        [!Button.CommandProperty] = new Binding("ClickYes"),
                   },
                   new Button()
                   {
                       Classes = { "sbutton", "gray" },
                       [Grid.ColumnProperty]=2,
                       Content = "No",Padding = Thickness.Parse("0,0,0,0"),
                       [!Button.CommandProperty] = new Binding("ClickNo"),
                   }
                }
            });
        }
    }
}
