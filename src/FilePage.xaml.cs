/*
 * Lists the downloaded files recorded in downloadfiles.txt under local application data, one path
 * per line. The constructor loads that list into the bound Files collection. A selection stores
 * the chosen entry and publishes its path through App.fileName. Each button, after a confirmation,
 * drops the selected entry, then rewrites the list file from what remains. Labels and prompts are
 * chosen by App.CN.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections.ObjectModel;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using System.Timers;
using Acr.UserDialogs;

namespace MotorNet
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FilePage : ContentPage
    {
        /// <summary>
        /// One list entry: path holds the whole line read from the list file, and FileName holds
        /// the text after its last '/'.
        /// </summary>
        public class DownloadFile
        {
            public string path { get; set; }
            public string FileName { get; set; }
        }
        public ObservableCollection<DownloadFile> Files { get; set; }
        /// <summary>
        /// Set only by the list's selection handler and cleared after either button acts; both
        /// buttons do nothing while it is null.
        /// </summary>
        private DownloadFile selectedFile;


        public FilePage()
        {
            selectedFile = null;

            InitializeComponent();
            if (App.CN)
            {
                CmdRemove.Text = "从列表中移除";
            }
            else
            {
                CmdRemove.Text = "RemoveFromList";
            }

            if (App.CN)
            {
                CmdDelete.Text = "移除文件";
            }
            else
            {
                CmdDelete.Text = "DeleteFile";
            }


            Files = new ObservableCollection<DownloadFile>();
            // Binding the ObservableCollection lets later Add and Remove calls update the list
            // view directly.
            FileListView.ItemsSource = Files;

            string s;
            s = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "downloadfiles.txt");

            if (System.IO.File.Exists(s))
            {

                foreach (string str in System.IO.File.ReadAllLines(s))
                {
                    string ss = str;
                    int i = 0;
                    // Each pass cuts everything up to the next '/', so "/data/x/log.bin" becomes
                    // "data/x/log.bin", then "x/log.bin", then "log.bin". A line with no '/' keeps
                    // its whole text as the name.
                    while (ss != null)
                    {
                        i = ss.IndexOf('/');
                        if (i == -1)
                            break;
                        ss = ss.Substring(i + 1);
                    }
                    Files.Add(new DownloadFile() { FileName = ss, path = str });
                }
            }
        }

        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // A cleared selection (the list dropping a removed entry) keeps the pick; both buttons
            // clear it themselves.
            if (e.SelectedItem == null)
                return;
            selectedFile = (DownloadFile)e.SelectedItem;
            // Shares the chosen path through App.fileName, which both buttons reset to "" once
            // they act.
            App.fileName = selectedFile.path;
        }

        private async void DelButton_Clicked(object sender, EventArgs e)
        {
            if (selectedFile != null)
            {
                bool result;
                if (App.CN)
                {
                    result = await UserDialogs.Instance.ConfirmAsync("确认删除文件？", null, "确认删除", "不删除");
                }
                else
                {
                    result = await UserDialogs.Instance.ConfirmAsync("Delect This File？", null, "Delete", "Cancel");
                }
                if (result)
                {
                    Files.Remove(selectedFile);
                    // Deletes the file on disk only after its entry has left the list.
                    System.IO.File.Delete(selectedFile.path);
                    selectedFile = null;
                    App.fileName = "";

                    string s = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "downloadfiles.txt");
                    // Rewrites the list by deleting it and appending each remaining path in
                    // collection order, with the first append creating the file again. When no
                    // entries remain, the file is not recreated, and the next load shows an empty
                    // list.
                    System.IO.File.Delete(s);
                    foreach (DownloadFile f in Files)
                    {
                        System.IO.File.AppendAllLines(s, new string[] { f.path }, Encoding.UTF8);
                    }
                }
            }
        }

        private async void RemoveButton_Clicked(object sender, EventArgs e)
        {
            if (selectedFile != null)
            {
                bool result;
                if (App.CN)
                {
                    result = await UserDialogs.Instance.ConfirmAsync("确认从列表中移除？", null, "确认移除", "不移除");
                }
                else
                {
                    result = await UserDialogs.Instance.ConfirmAsync("Remove File From List？", null, "Remove", "Cancel");
                }
                if (result)
                {
                    // Takes the entry off the list and rewrites the list file in the same way, but
                    // leaves the file itself on disk.
                    Files.Remove(selectedFile);
                    selectedFile = null;
                    App.fileName = "";

                    string s = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "downloadfiles.txt");
                    System.IO.File.Delete(s);
                    foreach (DownloadFile f in Files)
                    {
                        System.IO.File.AppendAllLines(s, new string[] { f.path }, Encoding.UTF8);
                    }
                }
            }
        }
    }
}
