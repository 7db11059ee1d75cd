/*
 * Tests of the files tab: each phone's file argument joins the list kept in downloadfiles.txt, a
 * picked row becomes the upgrade file shown on the connect tab, and the two buttons remove a row
 * from the list or delete the file after a confirm.
 */
using System.IO;
using MotorNet.Host;
using Xamarin.Forms;
using Xunit;

namespace MotorNet.Tests
{
    public class FileTests : PhoneTest
    {
        [Fact]
        public void PickRemoveAndDeleteUpdateFiles()
        {
            var m1 = NewFile("a/fw/m1.bin");
            var m2 = NewFile("b/m2.bin");
            // The first phone only adds m1 to the saved list, so the second lists both, in that
            // order.
            new Phone(m1, "zh");
            var phone = new Phone(m2, "zh");
            phone.Do("tab 1");
            Assert.Contains("0) m1.bin\n1) m2.bin\n", phone.Show());

            phone.Do("pick 0");
            phone.Do("tab 0");
            Assert.Contains("升级文件：" + m1, phone.Show());

            phone.Do("tab 1");
            phone.Do("pick 1");
            Answer("确认移除");
            phone.Do("tap 从列表中移除");
            // Removal rewrites the list without m2 but leaves the file on disk.
            Assert.Equal(new[] { m1 }, File.ReadAllLines(DataFile("downloadfiles.txt")));
            Assert.True(File.Exists(m2));
            // The platform's list clears its selection when the picked entry goes.
            phone.Screen.FindByName<ListView>("FileListView").SelectedItem = null;
            Assert.Equal("", App.fileName);

            phone.Do("pick 0");
            Answer("确认删除");
            phone.Do("tap 移除文件");
            Assert.False(File.Exists(m1));
            Assert.DoesNotContain("0) ", phone.Show());
            Assert.Equal("", App.fileName);
        }

        [Fact]
        public void RefusedConfirmOrNoPickedRowChangesNothing()
        {
            var m1 = NewFile("m1.bin");
            var phone = new Phone(m1, "en");
            phone.Do("tab 1");
            // With no row picked, neither tap changes anything.
            phone.Do("tap RemoveFromList");
            phone.Do("tap DeleteFile");

            phone.Do("pick 0");
            // Each refusal is answered before the tap that asks for it.
            Answer("Cancel");
            phone.Do("tap RemoveFromList");
            Answer("Cancel");
            phone.Do("tap DeleteFile");

            Assert.True(File.Exists(m1));
            Assert.Equal(new[] { m1 }, File.ReadAllLines(DataFile("downloadfiles.txt")));
            Assert.Contains("0) m1.bin\n", phone.Show());
        }
    }
}
