/*
 * Wraps a Bluetooth LE device as a reactive view model, copying its name, signal strength and
 * connection state into properties that notify only when a value changes.
 */
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using ReactiveUI;

namespace MotorNet
{
	public class ScanResultViewModel : ReactiveObject
	{
		public IDevice Device { get; private set; }

		private string name;
		public string Name
		{
			get => this.name;
			private set => this.RaiseAndSetIfChanged(ref this.name, value);
		}

		private int rssi;
		public int Rssi
		{
			get => this.rssi;
			private set => this.RaiseAndSetIfChanged(ref this.rssi, value);
		}

		private bool isConnected;
		public bool IsConnected
		{
			get => this.isConnected;
			set => this.RaiseAndSetIfChanged(ref this.isConnected, value);
		}

		/// <summary>
		/// Device must be non-null; any state other than Connected sets IsConnected false.
		/// </summary>
		public void TrySet(IDevice device)
		{
			Device = device;
			Name = device.Name;
			Rssi = device.Rssi;
			IsConnected = device.State == DeviceState.Connected;
		}
	}
}
