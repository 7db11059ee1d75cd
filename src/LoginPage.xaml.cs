/*
 * Runs a modal page for registering, logging in to, changing or recovering the password of the
 * controller whose serial is in App.rcv_serialNumber. The mode number sets which fields are
 * visible. The constructor stores the mode and starts a one-second timer that counts down the
 * resend button and expires the SMS code. ButtonVerify_Clicked sends a six-digit code through the
 * Aliyun SMS API and records the phone it went to. Button_Clicked checks the fields for the
 * current mode, puts the results in App static fields, records serial plus password through
 * WriteSection in some modes, and pops the page. The two find buttons switch the mode to 4 or 5 in
 * place.
 */
using System;
using System.Linq;
using System.Text;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Text.RegularExpressions;
using Acr.UserDialogs;

using System.IO;
using System.Security.Cryptography;

using Aliyun.Acs.Core;                  //短信服务
using Aliyun.Acs.Core.Exceptions;
using Aliyun.Acs.Core.Profile;

namespace MotorNet
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LoginPage : ContentPage
	{
        /// <summary>
        /// Current mode. Values 1–3 come from the constructor and 4 or 5 from the find buttons;
        /// Button_Clicked branches on it.
        /// </summary>
        int login;
        public static string regionId = "cn-hangzhou";                  // 地域ID
        public static string accessKey = "YOUR_ACCESS_KEY_ID";          // AccessKey准备使用RAM子账号的密钥, Access Key ID
        public static string accessSecret = "YOUR_ACCESS_KEY_SECRET";   // secret, Access Key Secret
        public static string templecode = "YOUR_TEMPLATE_CODE";         // 您自己设置短信父模板
        public static string signName = "YOUR_SIGN_NAME";               // 您自己设置短信签名
        public string phoneNumber = "13800000000";                      // 手机号码
        /// <summary>
        /// Seconds since the last code request. The timer counts it up to 60 and keeps the request
        /// button disabled while it is below 60. Starting at 60 leaves the button enabled when the
        /// page opens.
        /// </summary>
        int timecnt = 60;
        /// <summary>
        /// Code that VerifyCode must equal in modes 1, 4 and 5; SendSMS and the timer both
        /// overwrite it.
        /// </summary>
        string verify;
        /// <summary>
        /// Stays null until SendSMS runs, so no typed code can be accepted before one has been
        /// sent.
        /// </summary>
        string verifyphone;                                             // 验证码发往的手机号码
        RandomNumberGenerator randomNumberGenerator;
        /// <summary>
        /// Seconds since the code was issued. At 300 or more the timer replaces verify on every
        /// tick, so a sent code lasts about five minutes. Starting at 310 means verify is already
        /// regenerated every second before any SMS is sent.
        /// </summary>
        int validtimecnt = 310;

        /// <summary>
        /// Values other than 1–3 keep the XAML default visibility, but the value is still stored in
        /// login.
        /// </summary>
        public LoginPage(int loginway)
		{
			InitializeComponent ();
            randomNumberGenerator = RandomNumberGenerator.Create();

            switch (loginway)
            {
                case 1:                         //控制器注册
                    Login.Text = "注册控制器 记住序列号";
                    OldPassword.IsVisible = false;
                    PhoneNumber.IsVisible = true;
                    Password.IsVisible = true;
                    VerifyCmd.IsVisible = true;
                    VerifyCode.IsVisible = true;
                    ConfirmPassword.IsVisible = true;
                    Command.Text = "抄下并记住序列号再注册";            //注册
                    FindCommand.IsVisible = false;
                    DisplaySerialNumber.IsVisible = true;
                    SerialNumber.IsVisible = false;
                    DisplaySerialNumber.Text = "内部序列号" + App.rcv_serialNumber;
                    FindByPhoneCommand.IsVisible = false;
                    break;
                case 2:                         //控制器登录
                    OldPassword.IsVisible = false;
                    Login.Text = "登录控制器";
                    PhoneNumber.IsVisible = false;
                    Password.IsVisible = true;
                    VerifyCmd.IsVisible = false;
                    VerifyCode.IsVisible = false;
                    ConfirmPassword.IsVisible = false;
                    Command.Text = "登录";
                    FindCommand.IsVisible = true;
                    FindByPhoneCommand.IsVisible = true;
                    SerialNumber.IsVisible = false;
                    DisplaySerialNumber.IsVisible = false;
                    break;
                case 3:                         //控制器修改密码
                    OldPassword.IsVisible = true;
                    Login.Text = "修改控制器密码";
                    PhoneNumber.IsVisible = false;
                    Password.IsVisible = true;
                    VerifyCmd.IsVisible = false;
                    VerifyCode.IsVisible = false;
                    ConfirmPassword.IsVisible = true;
                    Command.Text = "修改密码";                  //修改密码
                    FindCommand.IsVisible = false;
                    // Shows only the first character, characters 8–11 and everything from index
                    // 16. A 20-character serial shows 1 + 4 + 4 characters. The serial needs at
                    // least 16 characters or Substring throws.
                    DisplaySerialNumber.Text = "产品序列号" + App.rcv_serialNumber.Substring(0, 1)
                        + "..." + App.rcv_serialNumber.Substring(8, 4) + "..." + App.rcv_serialNumber.Substring(16);
                    DisplaySerialNumber.IsVisible = true;
                    SerialNumber.IsVisible = false;
                    FindByPhoneCommand.IsVisible = false;
                    break;
                default:
                    break;
            }
            login = loginway;

            // This one timer drives both the resend countdown and the code expiry.
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                if (timecnt < 60)
                {
                    timecnt++;
                    // At timecnt 1 the label reads 59; at timecnt 60 the else branch re-enables
                    // the button.
                    VerifyCmd.Text = string.Format("获取验证码({0})", 60 - timecnt);
                    VerifyCmd.IsEnabled = false;
                }
                else
                {
                    VerifyCmd.Text = "获取验证码";
                    VerifyCmd.IsEnabled = true;
                }

                // Counts up to 300 ticks after a send. After that, each tick swaps in a fresh
                // random code, so the one sent by SMS no longer matches.
                if (validtimecnt < 300)
                    validtimecnt++;
                else
                {
                    verify = NextCode().ToString();
                }

                // If the page is not on the modal stack, the tick returns false and the timer
                // stops for good.
                return Navigation.ModalStack.Contains(this); // True = Repeat again while the page is open, False = Stop the timer
            });
        }

        /// <summary>
        /// Reads four cryptographic random bytes as an unsigned int, takes it modulo 899999 and
        /// adds 100000. That gives a six-digit code from 100000 to 999998; a raw value of 900000
        /// gives 1, then 100001.
        /// </summary>
        private int NextCode()
        {
            byte[] bytes = new byte[4];
            randomNumberGenerator.GetBytes(bytes);
            return 100000 + (int)(BitConverter.ToUInt32(bytes, 0) % 899999u);
        }

        // 发送短信
        public string SendSMS(string phone)
        {

            // A new client is built on every call from the static region and key fields.
            IClientProfile profile = DefaultProfile.GetProfile(regionId, accessKey, accessSecret);
            DefaultAcsClient client = new DefaultAcsClient(profile);

            CommonRequest request = new CommonRequest();
            request.Method = Aliyun.Acs.Core.Http.MethodType.POST;
            request.Domain = "dysmsapi.aliyuncs.com";
            request.Version = "2017-05-25";
            request.Action = "SendSms";
            request.AddQueryParameters("PhoneNumbers", phone);
            request.AddQueryParameters("SignName", signName);
            request.AddQueryParameters("TemplateCode", templecode);
            // The code and phone are stored before the request, so they stay set even when sending
            // throws and the error is caught below.
            verify = NextCode().ToString();
            verifyphone = phone;
            request.AddQueryParameters("TemplateParam", "{\"code\":\"" + verify + "\"}");
            // Only the SDK's ServerException and ClientException are caught and shown in an alert;
            // any other exception goes up to the click handler.
            try
            {
                CommonResponse response = client.GetCommonResponse(request);
                // 此处是接口返回的具体的请求结果数据
                Console.WriteLine(System.Text.Encoding.Default.GetString(response.HttpResponse.Content));
            }
            catch (ServerException e)
            {
                Console.WriteLine(e);
                UserDialogs.Instance.Alert(e.Message);      // 短信未发出
            }
            catch (ClientException e)
            {
                Console.WriteLine(e);
                UserDialogs.Instance.Alert(e.Message);      // 短信未发出
            }


            // Restarts the expiry count so the new code is accepted for the next 300 ticks.
            validtimecnt = 0;  //刷新时间
            return verify;
        }

        /// <summary>
        /// Checks are nested, so only the first failing rule is reported, as a single alert, and
        /// the page stays open. On success the handler sets App fields, may write the record file,
        /// then pops the modal page.
        /// </summary>
        async void Button_Clicked(object sender, EventArgs e)
        {
            switch (login)
            {
                case 1:
                    // These null checks guard the Length and Equals calls below; an Entry that was
                    // never typed into has null Text.
                    if (PhoneNumber.Text != null && Password.Text != null && ConfirmPassword.Text != null && VerifyCode.Text != null)
                    {

                        // Every phone check on this page uses this same pattern, which is anchored
                        // only at the start.
                        if (Regex.IsMatch(PhoneNumber.Text, @"^((\(\d{3}\))|(\d{3}\-))?1[3|4|5|8|9][0-9]\d{8}"))
                        {
                            if (Password.Text.Length == 4 && ConfirmPassword.Text.Length == 4)
                            {
                                if (Password.Text.Equals(ConfirmPassword.Text))
                                {
                                    // Both the code and the phone must match what SendSMS
                                    // recorded, so a different number typed after the request is
                                    // rejected.
                                    if (VerifyCode.Text.Equals(verify) && PhoneNumber.Text.Equals(verifyphone))
                                    {
                                        App.Confirm_password = Password.Text;   // password
                                        App.Confirm_PhoneNumber = PhoneNumber.Text;
                                        App.sendconfirm = 8;                    // data2 table header
                                        WriteSection(Password.Text);            //写password到序列号文件
                                        await Navigation.PopModalAsync();


                                    }
                                    else UserDialogs.Instance.Alert("请输入正确的手机验证码");
                                }
                                else UserDialogs.Instance.Alert("两次输入新密码不匹配");

                            }
                            else UserDialogs.Instance.Alert("请输入4位密码");

                        }
                        else UserDialogs.Instance.Alert("请输入正确的手机号码");

                    }
                    else UserDialogs.Instance.Alert("填写项目不能空");
                    break;
                // Only the length of the password is checked here, and nothing is written to the
                // record file.
                case 2:
                    if (Password.Text != null)
                    {
                        if (Password.Text.Length == 4)
                        {
                            App.Confirm_password = Password.Text;   // password
                            App.sendconfirm = 6;                    // data2 table header
                            await Navigation.PopModalAsync();

                        }
                        else UserDialogs.Instance.Alert("输入密码不正确");

                    }
                    else UserDialogs.Instance.Alert("输入密码不能空");

                    break;
                // The old password is only length-checked here. It is passed in App.Old_password
                // next to the new one.
                case 3:
                    if (Password.Text != null && ConfirmPassword.Text != null && OldPassword.Text != null)
                    {
                        if (Password.Text.Length == 4 && ConfirmPassword.Text.Length == 4 && OldPassword.Text.Length == 4)
                        {
                            if (Password.Text.Equals(ConfirmPassword.Text))
                            {
                                App.Old_password = OldPassword.Text;    // old password
                                App.Confirm_password = Password.Text;   // new password
                                App.sendconfirm = 2;                    // data2 table header
                                WriteSection(Password.Text);            //写password到序列号文件
                                await Navigation.PopModalAsync();

                            }
                            else UserDialogs.Instance.Alert("两次输入新密码不匹配");

                        }
                        else UserDialogs.Instance.Alert("请输入4位密码");

                    }
                    else UserDialogs.Instance.Alert("输入密码不能空");
                    break;
                case 4:
                    if (Password.Text != null && ConfirmPassword.Text != null && SerialNumber.Text != null && PhoneNumber.Text != null && VerifyCode.Text != null)
                    {
                        // The serial must be 17–20 characters long and equal App.rcv_serialNumber
                        // exactly.
                        if (SerialNumber.Text.Length >= 17 && SerialNumber.Text.Length <= 20)
                        {

                            if (SerialNumber.Text.Equals(App.rcv_serialNumber))
                            {
                                if (Regex.IsMatch(PhoneNumber.Text, @"^((\(\d{3}\))|(\d{3}\-))?1[3|4|5|8|9][0-9]\d{8}"))
                                {

                                    // In this mode only Password is length-checked;
                                    // ConfirmPassword must equal it below.
                                    if (Password.Text.Length == 4)
                                    {
                                        if (Password.Text.Equals(ConfirmPassword.Text))
                                        {
                                            if (VerifyCode.Text.Equals(verify) && PhoneNumber.Text.Equals(verifyphone))
                                            {
                                                App.Confirm_password = Password.Text;   // password
                                                App.Confirm_PhoneNumber = PhoneNumber.Text;
                                                // Recovery by serial sets the same sendconfirm
                                                // value, 8, as registration in mode 1.
                                                App.sendconfirm = 8;                    // data2 table header
                                                WriteSection(Password.Text);            //写password到序列号文件
                                                await Navigation.PopModalAsync();

                                            }
                                            else UserDialogs.Instance.Alert("请输入正确的手机验证码");
                                        }
                                        else UserDialogs.Instance.Alert("两次输入新密码不匹配");

                                    }
                                    else UserDialogs.Instance.Alert("请输入4位密码");

                                }
                                else UserDialogs.Instance.Alert("请输入正确的手机号码");

                            }
                            else UserDialogs.Instance.Alert("请输入当前控制器的产品序列号");

                        }
                        else UserDialogs.Instance.Alert("请输入正确长度的序列号");

                    }
                    else UserDialogs.Instance.Alert("输入内容不能空");
                    break;
                case 5:
                    if (Password.Text != null && ConfirmPassword.Text != null && PhoneNumber.Text != null && VerifyCode.Text != null)
                    {
                        if (Regex.IsMatch(PhoneNumber.Text, @"^((\(\d{3}\))|(\d{3}\-))?1[3|4|5|8|9][0-9]\d{8}"))
                        {
                            if (Password.Text.Length == 4)
                            {
                                if (Password.Text.Equals(ConfirmPassword.Text))
                                {
                                    if (VerifyCode.Text.Equals(verify) && PhoneNumber.Text.Equals(verifyphone))
                                    {
                                        App.Confirm_password = Password.Text;   // password
                                        App.Confirm_PhoneNumber = PhoneNumber.Text;
                                        // Recovery by phone sets sendconfirm to 12, unlike the
                                        // other verified modes.
                                        App.sendconfirm = 12;                   // data2 table header
                                        WriteSection(Password.Text);            //写password到序列号文件
                                        await Navigation.PopModalAsync();

                                    }
                                    else UserDialogs.Instance.Alert("请输入正确的手机验证码");
                                }
                                else UserDialogs.Instance.Alert("两次输入新密码不匹配");

                            }
                            else UserDialogs.Instance.Alert("请输入4位密码");

                        }
                        else UserDialogs.Instance.Alert("请输入正确的手机号码");

                    }
                    else UserDialogs.Instance.Alert("输入内容不能空");
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Stores serial plus password as one line in a record file in the app's local data folder.
        /// It replaces the existing line for this serial or appends a new one.
        /// </summary>
        private void WriteSection(string password)
        {
            string rcv = App.rcv_serialNumber + password;
            bool isexist = false;

            //保存序列号
            string recordpath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "motornetrecord.txt");

            if (File.Exists(recordpath))
            {
                string[] readText = File.ReadAllLines(recordpath);          // 读取所有行
                // The file is deleted and rebuilt from the in-memory copy, one line per append. If
                // a write fails partway, lines not yet appended are lost from disk.
                File.Delete(recordpath);                                    //删除文件

                foreach (var s in readText)
                {
                    // Every line containing the serial is replaced, so duplicate entries all get
                    // the new password. With serial "ABC" and password "5678", the line "ABC1234"
                    // becomes "ABC5678".
                    if (s.Contains(App.rcv_serialNumber))
                    {
                        isexist = true;
                        File.AppendAllLines(recordpath, new[] { rcv }, Encoding.UTF8);
                    }
                    else
                    {
                        File.AppendAllLines(recordpath, new[] { s }, Encoding.UTF8);
                    }
                }
            }

            // If the file was missing or no line matched, one new line is appended, which creates
            // the file when needed.
            if (!isexist)
            {
                File.AppendAllLines(recordpath, new[] { rcv }, Encoding.UTF8);
            }
        }

        /// <summary>
        /// Switches to mode 4 on the same page, so text already typed stays. It shows the serial,
        /// phone and code fields that Button_Clicked checks in that mode.
        /// </summary>
        private void ButtonFindPassword_Clicked(object sender, EventArgs e)
        {
            login = 4;
            Login.Text = "通过产品序列号找回控制器密码";
            FindByPhoneCommand.IsVisible = false;
            SerialNumber.IsVisible = true;
            PhoneNumber.IsVisible = true;
            Password.IsVisible = true;
            VerifyCmd.IsVisible = true;
            VerifyCode.IsVisible = true;
            ConfirmPassword.IsVisible = true;
            Command.Text = "重新注册";
            FindCommand.IsVisible = false;
        }

        /// <summary>
        /// Checks the phone first; only a matching number restarts both counters and sends a code.
        /// </summary>
        private void ButtonVerify_Clicked(object sender, EventArgs e)
        {
            if (PhoneNumber.Text != null)
            {
                if (Regex.IsMatch(PhoneNumber.Text, @"^((\(\d{3}\))|(\d{3}\-))?1[3|4|5|8|9][0-9]\d{8}"))
                {
                    timecnt = 0;
                    validtimecnt = 0;
                    SendSMS(PhoneNumber.Text);
                    // The timer also disables the button while timecnt is below 60; setting it
                    // here takes effect before the next tick.
                    VerifyCmd.IsEnabled = false;

                }
                else UserDialogs.Instance.Alert("请输入正确的手机号码");

            }
            else
            {
                UserDialogs.Instance.Alert("输入内容不能空");

            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        /// <summary>
        /// Mode 5 has the same fields as mode 4 except the serial, which is hidden because
        /// Button_Clicked does not check it in this mode.
        /// </summary>
        private void ButtonFindByPhonePassword_Clicked(object sender, EventArgs e)
        {
            login = 5;
            Login.Text = "通过手机找回控制器密码";
            FindByPhoneCommand.IsVisible = false;
            SerialNumber.IsVisible = false;
            PhoneNumber.IsVisible = true;
            Password.IsVisible = true;
            VerifyCmd.IsVisible = true;
            VerifyCode.IsVisible = true;
            ConfirmPassword.IsVisible = true;
            Command.Text = "重设密码";
            FindCommand.IsVisible = false;
        }
    }
}
