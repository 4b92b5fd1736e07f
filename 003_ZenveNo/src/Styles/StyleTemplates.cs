/*
 * Builds three control trees in code for use as control templates: a bordered, scrolling items
 * list, a column header with a sort icon and separator, and a two-state on/off switch. Each nested
 * class has a static Build that creates its tree, binds chosen properties to the templated control
 * through BindToTemplate, and registers named parts in the given name scope. Colours and sizes set
 * directly stay fixed, while bound values follow the templated control.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Media;

namespace ZenveNo.Styles
{
    internal partial class StyleTemplates
    {
        /// <summary>
        /// Wraps a TemplateBinding, so the target property follows templateProperty on whichever
        /// control the built tree is applied to as a template. The binding only resolves once the
        /// tree has a templated parent.
        /// </summary>
        private static void BindToTemplate(AvaloniaObject target, AvaloniaProperty targetProperty, AvaloniaProperty templateProperty)
        {
            AvaloniaObjectExtensions.Bind(target, targetProperty, new TemplateBinding(templateProperty));
        }

        private class ListTemplate
        {
            public static Control Build(INameScope nameScope)
            {
                var border = new Border
                {
                    Background = Brush.Parse("#262e39"),
                    BorderBrush = Brush.Parse("#333c47")
                };
                // Thickness and padding come from the templated control, but the two brushes above
                // stay fixed whatever the control sets.
                BindToTemplate(border, Border.BorderThicknessProperty, TemplatedControl.BorderThicknessProperty);
                BindToTemplate(border, Decorator.PaddingProperty, TemplatedControl.PaddingProperty);

                var scrollViewer = new ScrollViewer();
                border.Child = scrollViewer;

                var itemsPresenter = new ItemsPresenter { Name = "PART_ItemsPresenter" };
                scrollViewer.Content = itemsPresenter;
                // Registered under the same string as its Name, so a lookup of PART_ItemsPresenter
                // in this scope returns this presenter.
                nameScope.Register("PART_ItemsPresenter", itemsPresenter);
                // The panel that lays out the items follows the ItemsControl's ItemsPanel setting.
                BindToTemplate(itemsPresenter, ItemsPresenter.ItemsPanelProperty, ItemsControl.ItemsPanelProperty);
                // With Continue, Tab moves through the items one by one and then on past the list,
                // instead of treating the whole list as a single stop.
                KeyboardNavigation.SetTabNavigation(itemsPresenter, KeyboardNavigationMode.Continue);

                return border;
            }
        }

        private class ColumnHeaderTemplate
        {
            public static Control Build(INameScope nameScope)
            {
                // In the outer grid, column 0 (star) holds the content grid by default and column
                // 1 (Auto) holds the separator. This keeps the separator at the right edge, taking
                // only its 1-pixel width.
                var root = new Grid
                {
                    ColumnDefinitions = ColumnDefinitions.Parse("*,Auto")
                };
                BindToTemplate(root, Panel.BackgroundProperty, TemplatedControl.BackgroundProperty);

                var content = new Grid
                {
                    ColumnDefinitions = ColumnDefinitions.Parse("*,Auto")
                };
                root.Children.Add(content);
                BindToTemplate(content, Layoutable.HorizontalAlignmentProperty, ContentControl.HorizontalContentAlignmentProperty);
                BindToTemplate(content, Layoutable.VerticalAlignmentProperty, ContentControl.VerticalContentAlignmentProperty);
                // The control's Padding becomes the content grid's margin, which insets both the
                // header content and the sort icon.
                BindToTemplate(content, Layoutable.MarginProperty, TemplatedControl.PaddingProperty);

                var presenter = new ContentPresenter();
                content.Children.Add(presenter);
                BindToTemplate(presenter, ContentPresenter.ContentProperty, ContentControl.ContentProperty);

                // The triangle's path data is about 10.43 units wide and 6.1 high. With
                // Stretch.Uniform and Width 8, it scales by roughly 0.77 to about 8 by 4.7 and
                // keeps its proportions.
                var sortIcon = new Path
                {
                    Name = "SortIcon",
                    Fill = Brush.Parse("#FF444444"),
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Center,
                    Stretch = Stretch.Uniform,
                    Width = 8d,
                    Margin = Thickness.Parse("4,0,0,0"),
                    Data = Geometry.Parse("F1 M -5.215,6.099L 5.215,6.099L 0,0L -5.215,6.099 Z ")
                };
                content.Children.Add(sortIcon);
                nameScope.Register("SortIcon", sortIcon);
                // Column 1 of the content grid is Auto, so the icon sits just right of the content
                // and adds 12 to the width: 8 for the icon plus 4 for its left margin.
                Grid.SetColumn(sortIcon, 1);

                var separator = new Rectangle
                {
                    Name = "VerticalSeparator",
                    Width = 1d,
                    VerticalAlignment = VerticalAlignment.Stretch
                };
                root.Children.Add(separator);
                nameScope.Register("VerticalSeparator", separator);
                Grid.SetColumn(separator, 1);
                // Both the separator's colour and whether it shows follow the
                // DataGridColumnHeader's own properties.
                BindToTemplate(separator, Shape.FillProperty, DataGridColumnHeader.SeparatorBrushProperty);
                BindToTemplate(separator, Visual.IsVisibleProperty, DataGridColumnHeader.AreSeparatorsVisibleProperty);

                return root;
            }
        }

        private class SwitchTemplate
        {
            public static Control Build(INameScope nameScope)
            {
                var root = new Grid();

                var frame = new Border
                {
                    Background = Brush.Parse("#262e39"),
                    Padding = Thickness.Parse("5"),
                    BorderThickness = Thickness.Parse("1"),
                    BorderBrush = Brush.Parse("#333c47"),
                    CornerRadius = new CornerRadius(5)
                };
                root.Children.Add(frame);

                // Both state grids go into this grid with no row or column set, so they overlap in
                // one cell. Nothing in Build hides either one; their unchecked and checked classes
                // are what tell them apart.
                var states = new Grid();
                frame.Child = states;

                var uncheckedState = new Grid
                {
                    ColumnDefinitions = ColumnDefinitions.Parse("Auto, Auto")
                };
                uncheckedState.Classes.Add("unchecked");
                states.Children.Add(uncheckedState);

                var uncheckedKnob = new Border
                {
                    Width = 20d,
                    Height = 20d,
                    Background = Brush.Parse("#687585"),
                    CornerRadius = new CornerRadius(5)
                };
                // In the unchecked layout the knob stays in column 0, left of the Off text.
                uncheckedState.Children.Add(uncheckedKnob);

                var offText = new TextBlock
                {
                    Foreground = Brush.Parse("#687585"),
                    FontWeight = FontWeight.Bold,
                    Margin = Thickness.Parse("5,0,0,0"),
                    Text = "Off"
                };
                uncheckedState.Children.Add(offText);
                Grid.SetColumn(offText, 1);

                var checkedState = new Grid
                {
                    ColumnDefinitions = ColumnDefinitions.Parse("Auto, Auto")
                };
                checkedState.Classes.Add("checked");
                states.Children.Add(checkedState);

                var checkedKnob = new Border
                {
                    Width = 20d,
                    Height = 20d,
                    Background = Brush.Parse("#687585"),
                    CornerRadius = new CornerRadius(5)
                };
                checkedState.Children.Add(checkedKnob);
                // In the checked layout the knob moves to column 1, right of the On text, so
                // switching states shifts the knob from left to right.
                Grid.SetColumn(checkedKnob, 1);

                var onText = new TextBlock
                {
                    Foreground = Brush.Parse("#687585"),
                    FontWeight = FontWeight.Bold,
                    Margin = Thickness.Parse("2,0,5,0"),
                    Text = "On"
                };
                checkedState.Children.Add(onText);
                Grid.SetColumn(onText, 0);

                var fade = new Border
                {
                    Background = Brush.Parse("White"),
                    CornerRadius = new CornerRadius(5)
                };
                fade.Classes.Add("fade");
                // Added last to the root grid, so it is drawn above the frame and covers the whole
                // root cell.
                root.Children.Add(fade);

                return root;
            }
        }
    }
}
