using System;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MotorNet
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConnectPage : ContentPage
    {
        public ConnectPage()
        {
            InitializeComponent();
        }

        // A picked controller opens the login page in the way the user chooses (1 register,
        // 2 log in, 3 change password); cancel opens none.
        private async void DeviceList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
                return;
            ((ListView)sender).SelectedItem = null;
            App.hasSelected = true;

            var ways = new[] { "注册控制器", "登录控制器", "修改控制器密码" };
            var way = Array.IndexOf(ways, await UserDialogs.Instance.ActionSheetAsync(null, "取消", null, null, ways)) + 1;
            if (way == 0)
                return;
            App.loginway = way;
            await Navigation.PushModalAsync(new LoginPage(App.loginway));
        }
    }
}
