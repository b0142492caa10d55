using Xamarin.Forms;

namespace DorneNor.Shared
{
    public class MyZalreroView : ContentPage
    {
        WebView webView;

        public MyZalreroView()
        {


            webView = new WebView
            {
                Source = new UrlWebViewSource { Url = "https://my.parkingservice.example/" },
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            var toolbarItem2 = new ToolbarItem
            {
                Command = GoBackInBrower,
                Icon = "ic_arrow_left_white_48dp.png",
                Text = "Back",
                Priority = 0
            };
            ToolbarItems.Add(toolbarItem2);
            Content = new StackLayout
            {
                Children = { webView }
            };
        }

        Command goBackInBrower;

        Command GoBackInBrower
        {
            get { return goBackInBrower ?? (goBackInBrower  = new Command(ExecuteGoBackInBrowerCommand)); }
        }

        void ExecuteGoBackInBrowerCommand()
        {
            webView.GoBack();
        }

    }
}
