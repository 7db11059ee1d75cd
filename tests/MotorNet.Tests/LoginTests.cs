using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using MotorNet.Host;
using Xunit;

namespace MotorNet.Tests
{
    public class LoginTests : PhoneTest
    {
        /// <summary>
        /// Record lines are this serial followed directly by the password, as in Serial + "1234".
        /// </summary>
        const string Serial = "CHINA96Z201901010001";

        Phone OpenLogin(string way)
        {
            // sendconfirm is static and checked after each run, so every test starts it at zero.
            App.sendconfirm = 0;
            var phone = new Phone(null, "zh");
            phone.Do("radio Motor-A -60");
            phone.Do("tap 扫描");
            phone.Do("tap 停止");
            // Picking the row opens the action sheet, which takes this answer.
            Answer(way);
            phone.Do("pick 0");
            return phone;
        }

        // The verify button is labelled by the page's one-second timer.
        string SmsCode(Phone phone)
        {
            // The newline right after the label rules out a disabled button, so this waits up to
            // three seconds until the button can be tapped.
            Assert.True(SpinWait.SpinUntil(() => phone.Show().Contains("<获取验证码>\n"), 3000));
            phone.Do("tap 获取验证码");
            // Takes the six digits after "code": in the first [sms] line printed so far.
            return Regex.Match(Output.ToString(), @"\[sms\] .*""code"":""(\d{6})""").Groups[1].Value;
        }

        string LastAlert() => Output.ToString().Split('\n').Last(line => line.StartsWith("[alert]"));

        string[] Record() => File.ReadAllLines(DataFile("motornetrecord.txt"));

        static void AssertClosed(Phone phone) => Assert.Empty(phone.App.MainPage.Navigation.ModalStack);

        [Fact]
        public void RegisterWithTheSmsCode()
        {
            var phone = OpenLogin("注册控制器");
            Assert.True(App.hasSelected);
            Assert.Equal(1, App.loginway);
            phone.Do("type 0 13812345678");
            phone.Do("type 1 1234");
            phone.Do("type 2 1234");
            phone.Do("type 3 " + SmsCode(phone));
            // Changing the number after the code was sent makes the code fail until the number is
            // put back.
            phone.Do("type 0 13912345678");
            phone.Do("tap 抄下并记住序列号再注册");
            Assert.Equal("[alert] 请输入正确的手机验证码", LastAlert());
            phone.Do("type 0 13812345678");
            phone.Do("tap 抄下并记住序列号再注册");

            AssertClosed(phone);
            // Each way leaves its own sendconfirm: 8 here and after recovery by serial, 6 for log
            // in, 2 for a password change, 12 for recovery by phone.
            Assert.Equal((8, "1234", "13812345678"), (App.sendconfirm, App.Confirm_password, App.Confirm_PhoneNumber));
            Assert.Equal(new[] { Serial + "1234" }, Record());
        }

        [Fact]
        public void LogInAfterACancelledChoice()
        {
            var phone = OpenLogin("取消");
            // Cancelling the sheet opens no page; the row is then picked again with a way chosen.
            AssertClosed(phone);
            Answer("登录控制器");
            phone.Do("pick 0");
            phone.Do("type 0 4321");
            phone.Do("tap 登录");

            AssertClosed(phone);
            Assert.Equal((6, "4321"), (App.sendconfirm, App.Confirm_password));
            // Logging in writes no record.
            Assert.False(File.Exists(DataFile("motornetrecord.txt")));
        }

        [Fact]
        public void ChangePasswordReplacesTheRecord()
        {
            File.WriteAllLines(DataFile("motornetrecord.txt"), new[] { "OTHER0000000000000019999", Serial + "1111" });
            var phone = OpenLogin("修改控制器密码");
            phone.Do("type 0 1111");
            phone.Do("type 1 5678");
            phone.Do("type 2 5678");
            phone.Do("tap 修改密码");

            AssertClosed(phone);
            Assert.Equal((2, "1111", "5678"), (App.sendconfirm, App.Old_password, App.Confirm_password));
            // Only this serial's line changes; the other line and the order stay.
            Assert.Equal(new[] { "OTHER0000000000000019999", Serial + "5678" }, Record());
        }

        [Fact]
        public void RecoverBySerial()
        {
            var phone = OpenLogin("登录控制器");
            phone.Do("tap 通过产品序列号找回密码");
            phone.Do("type 0 " + Serial);
            phone.Do("type 1 13912345678");
            phone.Do("type 2 2468");
            phone.Do("type 3 2468");
            phone.Do("type 4 " + SmsCode(phone));
            phone.Do("tap 重新注册");

            AssertClosed(phone);
            Assert.Equal((8, "2468", "13912345678"), (App.sendconfirm, App.Confirm_password, App.Confirm_PhoneNumber));
            Assert.Equal(new[] { Serial + "2468" }, Record());
        }

        [Fact]
        public void RecoverByPhone()
        {
            var phone = OpenLogin("登录控制器");
            phone.Do("tap 通过手机号找回密码");
            phone.Do("type 0 15912345678");
            phone.Do("type 1 1357");
            phone.Do("type 2 1357");
            phone.Do("type 3 " + SmsCode(phone));
            phone.Do("tap 重设密码");

            AssertClosed(phone);
            Assert.Equal((12, "1357", "15912345678"), (App.sendconfirm, App.Confirm_password, App.Confirm_PhoneNumber));
            Assert.Equal(new[] { Serial + "1357" }, Record());
        }

        [Fact]
        public void EachCheckAlertsAndKeepsThePage()
        {
            var phone = OpenLogin("登录控制器");
            phone.Do("tap 登录");
            Assert.Equal("[alert] 输入密码不能空", LastAlert());

            phone.Do("tap 通过产品序列号找回密码");
            phone.Do("type 0 CHINA96Z201901010002");
            phone.Do("type 1 23912345678");
            phone.Do("type 2 2468");
            phone.Do("type 3 2469");
            phone.Do("type 4 000000");
            // Each wrong field is fixed after its alert, so the alerts follow the order of the
            // checks, ending with the code, for which no SMS was asked.
            foreach (var (alert, fix) in new[] {
                ("请输入当前控制器的产品序列号", "type 0 " + Serial),
                ("请输入正确的手机号码", "type 1 13912345678"),
                ("两次输入新密码不匹配", "type 3 2468"),
                ("请输入正确的手机验证码", null) })
            {
                phone.Do("tap 重新注册");
                Assert.Equal("[alert] " + alert, LastAlert());
                if (fix != null)
                    phone.Do(fix);
            }
            Assert.Single(phone.App.MainPage.Navigation.ModalStack);
            Assert.Equal(0, App.sendconfirm);
        }
    }
}
