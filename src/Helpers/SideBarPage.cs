using System.Threading.Tasks;
using Xamarin.Forms;

namespace DorneNor.Shared.Helpers
{
    /// <summary>
    /// A page with a left panel that opens over its content. The page puts its content in a
    /// RelativeLayout (PanelContainer), sets TransparentSize - the margins of the content left
    /// uncovered: the panel starts below Top, stops Bottom above the foot, and leaves Right free -
    /// and calls Init; it then fills LeftPanel.Content. IsShowLeftPanel opens and closes the panel.
    /// </summary>
    public class SideBarPage : ContentPage
    {
        public RelativeLayout PanelContainer { get; set; }

        public Thickness TransparentSize { get; set; }

        public ContentView LeftPanel { get; } = new ContentView { IsVisible = false, BackgroundColor = Xamarin.Forms.Color.White };

        /// <summary>
        /// Whether opening may be animated; pages turn it off when they disappear. The panel here
        /// is shown and hidden at once, so nothing waits on an animation.
        /// </summary>
        protected bool shouldAnim = true;

        public void Init(PanelSetEnum panels)
        {
            if (panels.HasFlag(PanelSetEnum.psLeft))
            {
                PanelContainer.Children.Add(LeftPanel,
                    Constraint.Constant(0),
                    Constraint.Constant(TransparentSize.Top),
                    Constraint.RelativeToParent(parent => parent.Width - TransparentSize.Right),
                    Constraint.RelativeToParent(parent => parent.Height - TransparentSize.Top - TransparentSize.Bottom));
            }
        }

        public bool IsShowLeftPanel
        {
            get => LeftPanel.IsVisible;
            set => LeftPanel.IsVisible = value;
        }

        public Task CloseLeftPanel()
        {
            IsShowLeftPanel = false;
            return Task.CompletedTask;
        }
    }
}
