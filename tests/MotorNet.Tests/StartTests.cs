/*
 * Tests start the app through Phone with a file path and a language, read the rendered screen text
 * from Show, and drive it with Do. They check the download list file, the start page, the control
 * tab's buttons, and that a command's exception reaches the captured console as an alert.
 */
using System;
using System.IO;
using System.Windows.Input;
using MotorNet.Host;
using ReactiveUI;
using Xamarin.Forms;
using Xunit;

namespace MotorNet.Tests
{
    public class StartTests : PhoneTest
    {
        [Fact]
        public void StartRecordsTheFileOnceAndShowsTheConnectTabInItsLanguage()
        {
            var file = NewFile("dl/motor.bin");
            // Starting twice with the same file must still leave a single line in
            // downloadfiles.txt.
            new Phone(file, "zh");
            var phone = new Phone(file, "zh");

            Assert.Equal(new[] { file }, File.ReadAllLines(DataFile("downloadfiles.txt")));
            Assert.IsType<AdapterPage>(((NavigationPage)phone.App.MainPage).RootPage);
            Assert.Equal(3, phone.Tabs.Children.Count);
            Assert.Contains($"升级文件：{file}\n<扫描>\n", phone.Show());
            // Only the exact "zh" code gives Chinese text; "zh-CN" shows English.
            Assert.Contains($"Update File:{file}\n<Scan>\n", new Phone(file, "zh-CN").Show());
        }

        [Fact]
        public void ControlTabShowsItsButtonGrid()
        {
            var phone = new Phone(null, "zh");
            phone.Do("tab 2");

            Assert.Contains("<升级>\n<刷机>\n<自学习>\n<保存>\n<取消跟随>\n<测试角度>\n<复位>\n", phone.Show());
        }

        [Fact]
        public void AnExceptionInACommandIsShownAsAnAlert()
        {
            // The exception below is caught only because a Phone has been started first.
            new Phone(null, "zh");
            ((ICommand)ReactiveCommand.Create(() => throw new InvalidOperationException("motor jammed"))).Execute(null);

            Assert.Contains("[alert] motor jammed", Output.ToString());
        }
    }
}
