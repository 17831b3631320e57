/*
 * Builds, in code, the views for two checkout-page item layouts: a round tip button that shows a
 * bound fraction as a percentage, and a product row with a cached picture, a name and a
 * description. Each call returns a new view tree, and its bindings resolve against whatever
 * BindingContext the host gives that tree. The tip frame takes its look from a style named
 * frameTips, which FindStyle looks up in the page's resources before the application's.
 */
using System;
using cyviDor.Model;
using Stripe;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace cyviDor.View
{
    public partial class CheckOutPage : ContentPage
    {
        /// <summary>
        /// The product's picture name is put in place of {0}; for example, "a1.png" becomes the
        /// image URL ending in /images/a1.png.
        /// </summary>
        private const string ProductImageUrlFormat = "https://www.shop-images.example/images/{0}";

        private object LoadTipTemplate()
        {
            var label = new Label
            {
                Padding = new Thickness(10, 10, 10, 10),
                VerticalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Transparent
            };
            // The path "." binds the label to the BindingContext itself, so each tip item is a
            // bare number. P0 multiplies it by 100 and drops decimals, so 0.15 shows as 15% in the
            // current culture's percent layout.
            label.SetBinding(Label.TextProperty, new Binding(".", stringFormat: "{0:P0}"));

            var frame = new Frame
            {
                Style = FindStyle("frameTips"),
                Padding = new Thickness(0),
                Margin = new Thickness(5),
                HasShadow = true,
                HeightRequest = 40,
                CornerRadius = 20,
                Content = label
            };

            var layout = new StackLayout();
            layout.Children.Add(frame);
            return layout;
        }

        private object LoadProductTemplate()
        {
            // The grid is 2 by 2 with auto-sized cells. The picture fills column 0 across both
            // rows, the name sits in row 0, column 1, and the description sits in row 1, column 1.
            var grid = new Grid { Padding = new Thickness(10) };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var imageSource = new UriImageSource();
            // The URI is built from the nested Picture.Picture value of the bound product,
            // formatted through ProductImageUrlFormat.
            imageSource.SetBinding(UriImageSource.UriProperty, new Binding("Picture.Picture", stringFormat: ProductImageUrlFormat));
            // A fetched picture is kept in the image cache for 14 days before it is requested
            // again.
            imageSource.CacheValidity = TimeSpan.FromDays(14);
            imageSource.CachingEnabled = true;

            var image = new Image
            {
                Aspect = Aspect.AspectFill,
                HeightRequest = 50,
                WidthRequest = 50,
                Source = imageSource
            };
            Grid.SetRowSpan(image, 2);
            grid.Children.Add(image);

            var nameLabel = new Label { FontAttributes = FontAttributes.Bold };
            Grid.SetColumn(nameLabel, 1);
            nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
            grid.Children.Add(nameLabel);

            var descriptionLabel = new Label
            {
                FontAttributes = FontAttributes.Italic,
                VerticalOptions = LayoutOptions.End
            };
            Grid.SetRow(descriptionLabel, 1);
            Grid.SetColumn(descriptionLabel, 1);
            descriptionLabel.SetBinding(Label.TextProperty, new Binding("Description"));
            grid.Children.Add(descriptionLabel);

            return grid;
        }

        /// <summary>
        /// Looks up a style by key, first in the page's resources and then in the application's. It
        /// returns null when neither holds the key or when the value found is not a Style.
        /// </summary>
        private Style FindStyle(string key)
        {
            // A key found on the page ends the search even when its value is not a Style, so the
            // result is null and the application's resources are never checked.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value as Style;

            object appValue = null;
            // The null-conditional calls leave appValue null when there is no current application
            // or it has no resources.
            Xamarin.Forms.Application.Current?.Resources?.TryGetValue(key, out appValue);
            return appValue as Style;
        }
    }
}
