/*
 * Defines the cart-row template in code and assigns item templates to the checkout page's three
 * list views. Each cart row is a one-row grid showing the item's name, a minus/quantity/plus
 * stepper, its currency-formatted total and a delete button. Every button carries the row's bound
 * item as its CommandParameter and is wired to a click handler in another part of this partial
 * class. The tips and transfer lists use the `LoadTipTemplate` and `LoadProductTemplate` factory
 * methods.
 */
using cyviDor.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace cyviDor.View
{
    public partial class CheckOutPage : ContentPage
    {
        /// <summary>
        /// The three views must already exist when this runs, because each assignment dereferences
        /// them.
        /// </summary>
        private void LoadItemTemplates()
        {
            OrderListView.ItemTemplate = CreateCartItemTemplate();
            // With this `DataTemplate` constructor, the method group is invoked as a factory each
            // time the view needs a new item view.
            TipsCollectionView.ItemTemplate = new DataTemplate(LoadTipTemplate);
            PaymentsTransferCollectionView.ItemTemplate = new DataTemplate(LoadProductTemplate);
        }

        private DataTemplate CreateCartItemTemplate()
        {
            // The lambda runs once for every row view that is created, so each row gets its own
            // controls and its own handler subscriptions.
            return new DataTemplate(() =>
            {
                var grid = new Grid { RowSpacing = 15 };
                // The layout has one row and three equal star columns. A fixed 20-unit fourth
                // column holds the 20-unit delete button, and the star columns split the width
                // that remains.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });

                var lblName = new Label { VerticalOptions = LayoutOptions.Center };
                lblName.SetBinding(Label.TextProperty, new Binding("Name"));
                // A dynamic resource keeps following the key, so the row picks up a style that is
                // replaced at runtime.
                lblName.SetDynamicResource(VisualElement.StyleProperty, "ListItemDetailTextStyle");
                Grid.SetRow(lblName, 0);
                Grid.SetColumn(lblName, 0);
                grid.Children.Add(lblName);

                var quantityLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.Center
                };
                Grid.SetRow(quantityLayout, 0);
                Grid.SetColumn(quantityLayout, 1);

                var btnMinus = new ImageButton
                {
                    StyleId = "BtnMinus",
                    Source = "minus.png",
                    WidthRequest = 20,
                    HeightRequest = 20,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                btnMinus.Clicked += BtnMinus_Clicked;
                // The path "." binds to the row's whole BindingContext, which makes the cart item
                // itself the button's CommandParameter.
                btnMinus.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                quantityLayout.Children.Add(btnMinus);

                var lblQuantity = new Label
                {
                    StyleId = "lblQuantity",
                    VerticalOptions = LayoutOptions.Center
                };
                // The "{0}" format turns the quantity into the label's text.
                lblQuantity.SetBinding(Label.TextProperty, new Binding("Quantity", stringFormat: "{0}"));
                lblQuantity.SetDynamicResource(VisualElement.StyleProperty, "ListItemDetailTextStyle");
                quantityLayout.Children.Add(lblQuantity);

                var btnPlus = new ImageButton
                {
                    StyleId = "BtnPlus",
                    Source = "plus.png",
                    HorizontalOptions = LayoutOptions.Center,
                    WidthRequest = 20,
                    HeightRequest = 20,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                btnPlus.Clicked += BtnPlus_Clicked;
                btnPlus.SetBinding(ImageButton.CommandParameterProperty, new Binding(".", BindingMode.TwoWay));
                quantityLayout.Children.Add(btnPlus);

                grid.Children.Add(quantityLayout);

                var lblTotal = new Label { VerticalOptions = LayoutOptions.Center };
                // The "{0:C}" format renders `TotalItem` as currency for the current culture.
                lblTotal.SetBinding(Label.TextProperty, new Binding("TotalItem", stringFormat: "{0:C}"));
                lblTotal.SetDynamicResource(VisualElement.StyleProperty, "ListItemDetailTextStyle");
                Grid.SetRow(lblTotal, 0);
                Grid.SetColumn(lblTotal, 2);
                grid.Children.Add(lblTotal);

                var btnDelete = new ImageButton
                {
                    StyleId = "BtnDelete",
                    Source = "delete.png",
                    WidthRequest = 20,
                    HeightRequest = 20,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                // No row is set, so the button stays in row 0, which is the only row.
                Grid.SetColumn(btnDelete, 3);
                btnDelete.Clicked += BtnDelete_Clicked;
                btnDelete.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                grid.Children.Add(btnDelete);

                // The grid is the root view of each generated cart row.
                return grid;
            });
        }
    }
}
