/*
 * Starts the Prism application on an Autofac container and holds static state that the whole app
 * shares. The constructor that takes a file path and a culture name sets the language flag. If
 * that file exists, it also adds the path once to downloadfiles.txt in local application data.
 * OnInitialized resets the connection and session flags and maps each Page type to a ViewModel
 * type by name. It then navigates to the tabbed AdapterPage inside a NavigationPage.
 */
using Prism;
using Prism.Ioc;
using System;
using Prism.Mvvm;
using ReactiveUI;
using System.Resources;
using System.Runtime.ExceptionServices;
using Autofac;
using Prism.Autofac;
using Xamarin.Forms.Internals;
using System.IO;
using System.Linq;
using System.Text;
using Acr.UserDialogs;
using Xamarin.Forms;

namespace MotorNet
{
    public class App : PrismApplication
    {
        /// <summary>
        /// Path given to the path-taking constructor. It is also the exact line written to the
        /// download list and looked up there.
        /// </summary>
        public static string fileName;
        public static string rcv_serialNumber="CHINA96Z201901010001";
        public static int loginway=0;
        public static string Confirm_password="0101";
        public static string Old_password ="0101";
        public static string Confirm_PhoneNumber ="8610000000000";
        public static int sendconfirm=0;
        public static bool NewVersion= false;
        public static bool hasSelected = false;
        public static uint crc_infoc0 = 0;
        public static uint crc_infoc1 = 0;
        public static int maintainPackCnt = 0;

        /// <summary>
        /// OnInitialized sets this back to 2, along with the verification and password flags below.
        /// </summary>
        public static int hasserialnumber = 2;
        public static bool hasverified = false;
        public static int PassOk = 0;
        public static int HasPassOk = 0;
        public static bool bms;
        protected override async void OnInitialized()
        {
            maintainPackCnt = 0;
            hasSelected = false;
            isConnected = false;
            isConnectedLost = false;
            // Replaces every "Page" in the full type name with "ViewModel", so
            // MotorNet.AdapterPage maps to MotorNet.AdapterViewModel. Type.GetType returns null
            // when no type has that name.
            ViewModelLocationProvider.SetDefaultViewTypeToViewModelTypeResolver((viewType) =>
            {
                return Type.GetType(viewType.FullName.Replace("Page", "ViewModel"));
            });

            
            var result = await NavigationService.NavigateAsync("NavigationPage/AdapterPage");
            // Failures come back in the result rather than being thrown. They are only written to
            // the console, and startup goes on.
            if (!result.Success)
            {

                Console.WriteLine(result.Exception);
            }
            // These resets run only after the awaited navigation finishes.
            hasserialnumber = 2;
            hasverified = false;
            PassOk = 0;
            HasPassOk = 0;
            bms = false;
            CompPhoneOk = false;

        }

        public static uint date = 0;
        public static string lang;
        public static bool isConnectedLost = false;
        public static bool isConnected = false;
        public static bool CN = false;
        public static bool CompPhoneOk = false;
        public App(string str, string ciname) {

            fileName = str;
            // Any culture name other than exactly "zh", such as "zh-CN", leaves CN false.
            if (ciname == "zh")
            {
                CN = true;
            }
            else
            {
                CN = false;
            }
                // The download list changes only when the given file exists on disk.
                if (File.Exists(fileName))
                {
                var fn = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData),"downloadfiles.txt");
                if (File.Exists(fn))
                    {
                        // Read entire file and split on line breaks.
                        var fnRtxt = File.ReadAllLines(fn);

                        // Select lines that match our pattern, and select the first match.
                        var matchingLine = fnRtxt.FirstOrDefault(d => d == fileName);
                        // An exact, case-sensitive whole-line match stops the same path from being
                        // added twice.
                        if (matchingLine == null)
                        {
                            File.AppendAllLines(fn, new string[] { fileName }, Encoding.UTF8);
                        }
                    }
                    else
                    {
                        // If the list file does not exist yet, AppendAllLines creates it with this
                        // first entry.
                        File.AppendAllLines(fn, new string[] { fileName }, Encoding.UTF8);
                    }
                }

            }
        protected override IContainerExtension CreateContainerExtension()
        {
            var builder = new ContainerBuilder();
            // AutoActivate makes Autofac build the single GlobalExceptionHandler as soon as the
            // container is built, not on its first resolve.
            builder.RegisterType<GlobalExceptionHandler>().As<IStartable>().AutoActivate().SingleInstance();

            return new AutofacContainerExtension(builder);
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterInstance<IUserDialogs>(UserDialogs.Instance);
            // Both pages must be registered, or the "NavigationPage/AdapterPage" URI in
            // OnInitialized cannot be resolved.
            containerRegistry.RegisterForNavigation<NavigationPage>();
            containerRegistry.RegisterForNavigation<AdapterPage>();
        }

        /// <summary>
        /// Unlike the path-taking constructor, this one leaves fileName and CN unchanged.
        /// </summary>
        public App(IPlatformInitializer initializer):base(initializer)
        {
        }

    }



}
