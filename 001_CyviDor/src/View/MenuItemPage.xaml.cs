/*
 * Shows one menu item as a page with a picture carousel, its ingredients grouped in a multi-select
 * list, a quantity counter and an add-to-cart button whose label carries the running total.
 * OnAppearing builds the groups from menu.Ingredients and preselects the Included ones. Selection
 * changes rewrite each ingredient's Use flag, which calcTotalAddons reads to price the extras.
 * calcTotal reruns after every quantity or selection change, so the button text stays current. On
 * add to cart, each group's minimum is checked, then an OrderItem is built, handed back through
 * the optional TaskCompletionSource, and the page pops to the root.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using cyviDor.Model;
using cyviDor.Resources;
using cyviDor.Util;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace cyviDor.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuItemPage : ContentPage
    {
        /// <summary>
        /// The setter raises a change notification only when the new value differs. The constructor
        /// also makes this menu the page's BindingContext.
        /// </summary>
        private Model.Menu menu
        {
            get { return _menu; }
            set
            {
                if (Equals(_menu, value))
                    return;
                _menu = value;
                OnPropertyChanged(nameof(menu));
            }
        }
        private Model.Menu _menu;

        /// <summary>
        /// Groups shown by MenuListView, rebuilt each time the page appears.
        /// </summary>
        private ObservableCollection<IngredientGroup> IngredientsGroup
        {
            get { return _ingredientsGroup; }
            set
            {
                if (Equals(IngredientsGroup, value))
                    return;
                _ingredientsGroup = value;
                OnPropertyChanged(nameof(IngredientsGroup));
            }
        }
        private ObservableCollection<IngredientGroup> _ingredientsGroup;

        ObservableCollection<UriImageSource> SliderUriImages;
        /// <summary>
        /// Units ordered. It starts at 1, and BtnMinus keeps it from dropping below 1, so a total
        /// is never multiplied by zero.
        /// </summary>
        int quantity = 1;

        /// <summary>
        /// Distinct group names of the menu's ingredients, recomputed both on appearing and on add
        /// to cart.
        /// </summary>
        private List<string> categories
        {
            get { return _categories; }
            set
            {
                if (Equals(categories, value))
                    return;
                _categories = value;
                OnPropertyChanged(nameof(categories));
            }
        }
        private List<string> _categories;

        /// <summary>
        /// Completed with the built OrderItem on add to cart. When it is null, the item is handed
        /// to no caller and the page still pops to root.
        /// </summary>
        readonly TaskCompletionSource<OrderItem> tcsOrderItem;

        public MenuItemPage()
        {

            InitializeComponent();
        }

        public MenuItemPage(Model.Menu m, TaskCompletionSource<OrderItem> tcs = null)
        {
            InitializeComponent();
            menu = m;
            BindingContext = menu;
            tcsOrderItem = tcs;
        }

        /// <summary>
        /// Método que se ejecuta cuando la página aparece.
        /// </summary>
        protected override void OnAppearing()
        {
            // Any exception while building the page, such as a null Ingredients list, is shown as
            // an alert instead of propagating.
            try
            {
                // 11.06.2022 initial configuration
                categories = new List<string>();
                // Pictures load before the list, and with none the carousel grid is hidden.
                LoadPictures();
                IngredientsGroup = new ObservableCollection<IngredientGroup>();
                // Distinct keeps first-seen order, so groups appear in the order of their first
                // ingredient, and a null group stays as its own entry.
                categories.AddRange(menu.Ingredients.Select(c => c.Group).Distinct());
                foreach (string s in categories)
                {
                    IngredientGroup a = new IngredientGroup(s);
                    // FindAll compares with ==, so the null group collects every ingredient that
                    // has no group.
                    foreach (Ingredients i in menu.Ingredients.FindAll(item => item.Group == s))
                    {
                        a.Add(i);
                        if (i.Included)
                            MenuListView.SelectedItems.Add(i);
                    }

                    // Only the display name changes here, after the members were gathered under
                    // the raw value s. A null group becomes "0", and "0" is shown under the
                    // pickup-options label.
                    if(a.Group==null)
                    {
                        a.Group = "0";
                    }

                    if (a.Group.Equals("0"))
                    {
                        a.Group = AppResources.LbPickupOptions;
                    }

                    IngredientsGroup.Add(a);
                }

                MenuListView.ItemsSource = IngredientsGroup;

            }
            catch
              (Exception e)
            {
                _ = DisplayAlert(AppResources.MessageError, e.Message, AppResources.MessageOK);

            }
        }

        /// <summary>
        /// Builds one cached UriImageSource per picture from UtilRest.SERVICE, a slash and the
        /// picture path, and keeps each image cached for five days.
        /// </summary>
        private void LoadPictures()
        {
            SliderUriImages = new ObservableCollection<UriImageSource>();

            // Check.
            if (menu.Pictures == null || menu.Pictures.Count == 0)
            {
                GridPicture.IsVisible = false;
                return;
            }

            // Add images.
            foreach (Pictures obj in menu.Pictures)
            {
                // 06.10.2021 load by cache
                UriImageSource uriImageSource = new UriImageSource
                {
                    Uri = new Uri(UtilRest.SERVICE + "/" + obj.Picture),
                    CachingEnabled = true,
                    CacheValidity = new TimeSpan(5, 0, 0, 0)
                };
                SliderUriImages.Add(uriImageSource);

            }

            CarouselImages.ItemsSource = SliderUriImages;
        }

        /// <summary>
        /// Sums AdditionalPrice over ingredients in use and skips zero or negative prices. Example:
        /// used extras at 1.50 and 0.75 give 2.25.
        /// </summary>
        private double calcTotalAddons()
        {
            double ptotaladd = 0;
            foreach (var item in menu.Ingredients)
            {
                if (item.Use && item.AdditionalPrice > 0)
                {
                    ptotaladd += item.AdditionalPrice;

                }
            }
            return ptotaladd;
        }

        /// <summary>
        /// Calcular total
        /// </summary>
        private double calcTotal()
        {

            // Base price plus extras, times quantity. Example: 8.00 with 2.25 of extras and
            // quantity 2 gives 20.50, which is also formatted into the button label.
            double ptotal = menu.Price;
            ptotal += calcTotalAddons();

            ptotal *= quantity;
            Button_AddToCart.Text = string.Format(AppResources.ButtonAddCart, ptotal);

            return ptotal;
        }

        private async void Button_AddToCart_Clicked(object sender, EventArgs e)
        {
            // Every group is checked against its minimum before anything is returned. The first
            // group that falls short shows an alert and cancels the add.
            categories = new List<string>();
            categories.AddRange(menu.Ingredients.Select(c => c.Group).Distinct());
            foreach (string s in categories)
            {
                // 30.06.2022 check if exist ingrediente min
                int w = 0;
                int w_min = 0;
                foreach (Ingredients i in menu.Ingredients.FindAll(item => item.Group == s))
                {
                    if (i.Use)
                        w++;

                    // 30.06.2022 only last item min
                    if (i.Min > 0)
                        w_min = i.Min;
                }

                // Example: a minimum of 2 with one used ingredient gives w=1 < 2, so the alert
                // names the group and nothing is added.
                if (w < w_min)
                {
                    await DisplayAlert(AppResources.MessageError, AppResources.LbPickupIngredientsMin + " " + w_min + " " + AppResources.LbPickupIngredientsMinV2 + " " + s, AppResources.MessageOK);
                    return;
                }
            }

            var OrderItem = new OrderItem(menu);
            OrderItem.Quantity = quantity;
            // TotalItem includes quantity, while TotalAddons is a per-unit figure, since
            // calcTotalAddons does not multiply by quantity.
            OrderItem.TotalItem = calcTotal();
            OrderItem.TotalAddons = calcTotalAddons();
            OrderItem.Instructions = customInstructions.Text;
            // TrySetResult hands the item to an awaiting caller and does nothing if the task was
            // already completed.
            tcsOrderItem?.TrySetResult(OrderItem);
            await Navigation.PopToRootAsync();
        }

        private void ToolbarItem_CheckOut_Clicked(object sender, EventArgs e)
        {
        }

        private void BtnMinus_Clicked(object sender, EventArgs e)
        {
            // The label and button total are refreshed only when the quantity actually changes.
            if (quantity > 1)
            {
                quantity = quantity - 1;
                lblQuantity.Text = quantity.ToString();
                calcTotal();
            }
        }

        private void BtnPlus_Clicked(object sender, EventArgs e)
        {
            quantity = quantity + 1;
            lblQuantity.Text = quantity.ToString();
            calcTotal();
        }

        /// <summary>
        /// Evento de seleccion de item
        /// </summary>
        private void OnCollectionViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var currentSelection = e.CurrentSelection;

            var collectionView = (CollectionView)sender;
            var selectedItems = collectionView.SelectedItems;
            // Use is rewritten for every ingredient from the current selection, so the flags
            // mirror what the list has selected.
            foreach (Model.Ingredients ing in menu.Ingredients)
            {
                if (currentSelection.Contains(ing))
                {
                    ing.Use = true;
                }
                else
                {
                    ing.Use = false;
                }
            }

            if (selectedItems.Count > 0)
            {
                // The last entry of SelectedItems is taken as the newest pick, and its Max governs
                // its group.
                Model.Ingredients x = (Model.Ingredients)selectedItems[selectedItems.Count - 1];
                if (x.Max > 1)
                {
                    // Counts the group's used ingredients. Once the count passes Max, the newest
                    // pick is deselected and the limit is shown. Example: with Max 3, a fourth
                    // pick reaches w=4 > 3.
                    int w = 0;
                    foreach (Model.Ingredients y in menu.Ingredients.FindAll(item => item.Group == x.Group))
                    {
                        if (y.Use)
                            w++;
                        if (w > x.Max)
                        {
                            selectedItems.Remove(x);
                            _ = DisplayAlert(AppResources.MessageError, AppResources.LbPickupIngredientsMax + " " + x.Max, AppResources.MessageOK);
                            break;
                        }
                    }
                }

                // max = 1
                if (x.Max == 1)
                {
                    // With Max 1 the group behaves as a single choice: every other used ingredient
                    // in it is cleared and deselected, leaving x.
                    foreach (Model.Ingredients y in menu.Ingredients.FindAll(item => item.Group == x.Group))
                    {
                        if (y.Use && y != x)
                        {
                            y.Use = false;
                            selectedItems.Remove(y);
                        }
                    }
                }
            }


            // Reprices after the flags settle, so the button reflects the final selection.
            calcTotal();

        }

    }
}
