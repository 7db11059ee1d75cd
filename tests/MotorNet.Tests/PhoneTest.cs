using System;
using System.IO;
using Plugin.BLE;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MotorNet.Tests
{
    // Each test starts the app as the phone does, with its own LocalApplicationData folder, a new
    // radio and the console captured; a dialog's question takes its answer from Console.In.
    public abstract class PhoneTest
    {
        protected readonly string Home = Directory.CreateTempSubdirectory().FullName;
        protected readonly StringWriter Output = new StringWriter();

        protected PhoneTest()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Home);
            Console.SetOut(Output);
            CrossBluetoothLE.Current.Adapter = new Adapter();
        }

        protected string DataFile(string name) => Path.Combine(Home, name);

        protected string NewFile(string name)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(DataFile(name)));
            File.WriteAllText(DataFile(name), "firmware");
            return DataFile(name);
        }

        protected static void Answer(string line) => Console.SetIn(new StringReader(line + "\n"));
    }
}
