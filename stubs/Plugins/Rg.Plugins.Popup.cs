// Stand-in for Rg.Plugins.Popup: popup pages shown over the current page on the text screen (animations are looks only).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Enums { public enum MoveAnimationOptions { Center, Left, Right, Top, Bottom } }

namespace Rg.Plugins.Popup.Animations
{
    public interface IPopupAnimation { }
    public abstract class BaseAnimation : IPopupAnimation
    {
        public uint DurationIn { get; set; } = 200;
        public uint DurationOut { get; set; } = 200;
        public Easing EasingIn { get; set; } = Easing.Linear;
        public Easing EasingOut { get; set; } = Easing.Linear;
    }
    public class FadeAnimation : BaseAnimation { public bool HasBackgroundAnimation { get; set; } = true; }
    public class MoveAnimation : FadeAnimation
    {
        public Enums.MoveAnimationOptions PositionIn { get; set; }
        public Enums.MoveAnimationOptions PositionOut { get; set; }
    }
    public class ScaleAnimation : MoveAnimation
    {
        public double ScaleIn { get; set; } = 0.8;
        public double ScaleOut { get; set; } = 0.8;
    }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public IPopupAnimation Animation { get; set; } = new ScaleAnimation();
        public bool CloseWhenBackgroundIsClicked { get; set; } = true;
        protected virtual bool OnBackgroundClicked() => CloseWhenBackgroundIsClicked;
        internal void Laid() => LayoutChildren(0, 0, 360, 640);
    }
}

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
        Task RemovePageAsync(PopupPage page, bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        static readonly Contracts.IPopupNavigation instance = new Impl();
        public static Contracts.IPopupNavigation Instance => instance;
        public static IReadOnlyList<PopupPage> PopupStack => instance.PopupStack;
        public static Task PushAsync(PopupPage page, bool animate = true) => instance.PushAsync(page, animate);
        public static Task PopAsync(bool animate = true) => instance.PopAsync(animate);

        class Impl : Contracts.IPopupNavigation
        {
            public Impl() { TextScreen.Rg.PopTopAction = () => PopAsync(); }
            public IReadOnlyList<PopupPage> PopupStack => Host.popups.Cast<PopupPage>().ToList();
            /// <summary>
            /// The animate argument is ignored and the push finishes at once; the library plays the
            /// page's Animation when animate is true.
            /// </summary>
            public Task PushAsync(PopupPage page, bool animate = true) => Host.OnUi(() =>
            {
                Host.popups.Add(page);
                page.Parent = Application.Current;
                page.Laid();
                page.SendAppearing();
                return Task.CompletedTask;
            });
            public Task PopAsync(bool animate = true) => Host.OnUi(() =>
            {
                if (Host.popups.Count == 0) throw new InvalidOperationException("No Page in PopupStack");
                return RemovePageAsync((PopupPage)Host.popups.Last(), animate);
            });
            public Task RemovePageAsync(PopupPage page, bool animate = true) => Host.OnUi(() =>
            {
                // A page that is not on the stack is passed over without error; the library throws
                // InvalidOperationException for it.
                if (!Host.popups.Remove(page)) return Task.CompletedTask;
                page.SendDisappearing();
                page.Parent = null;
                return Task.CompletedTask;
            });
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    /// <summary>
    /// Empty here; the library's class holds the popup push and pop extension methods on
    /// INavigation.
    /// </summary>
    public static class NavigationExtension
    {
    }
}
