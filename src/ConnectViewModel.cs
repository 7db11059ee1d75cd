using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using MotorNet.Infrastructure;
using Acr.UserDialogs;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using System.Threading;
using ReactiveUI;
using System.Windows.Input;
using Plugin.BLE.Abstractions.EventArgs;
using Prism.Navigation;
using System.IO;

namespace MotorNet
{
	public class ConnectViewModel : Infrastructure.ViewModel
	{
		IAdapter adapter;

		public ObservableCollection<ScanResultViewModel> DeviceResults { get; } = new ObservableCollection<ScanResultViewModel>();

		private string fileName;
		public string FileName
		{
			get => this.fileName;
			private set => this.RaiseAndSetIfChanged(ref this.fileName, value);
		}

		public ICommand ScanToggle { get; }
		public ICommand OpenSettings { get; }
		public ICommand ToggleAdapterState { get; }
		public ICommand SelectFile { get; }

		private string cmdName;
		public string CmdName
		{
			get => this.cmdName;
			private set => this.RaiseAndSetIfChanged(ref this.cmdName, value);
		}

		private string title;
		public string Title
		{
			get => this.title;
			private set => this.RaiseAndSetIfChanged(ref this.title, value);
		}

		private bool isScanning;
		public bool IsScanning
		{
			get => this.isScanning;
			private set => this.RaiseAndSetIfChanged(ref this.isScanning, value);
		}

		private bool isConnect;
		public bool IsConnect
		{
			get => this.isConnect;
			private set => this.RaiseAndSetIfChanged(ref this.isConnect, value);
		}

		CancellationTokenSource _cancellationTokenSource;

		async void ScanForDevices()
		{
			DeviceResults.Clear();
			App.hasSelected = false;

			// Connected devices are shown before scanning starts because a scan only reports
			// advertising devices, and a connected one may not advertise.
			foreach (var connectedDevice in adapter.ConnectedDevices)
			{
				//update rssi for already connected evices (so tha 0 is not shown in the list)
				try
				{
					await connectedDevice.UpdateRssiAsync();
				}
				catch (Exception)
				{
					Console.WriteLine("Failed to update RSSI for " + connectedDevice.Name);
				}

				AddOrUpdateDevice(connectedDevice);
			}

			// A new token source is made on every scan; turning the toggle off cancels it, which
			// stops the scan.
			_cancellationTokenSource = new CancellationTokenSource();

			try
			{
				await adapter.StartScanningForDevicesAsync(cancellationToken: _cancellationTokenSource.Token);
			}
			catch (Exception e)
			{
				// A scan that fails (Bluetooth off, no permission) goes to the app's exception handler.
				RxApp.DefaultExceptionHandler.OnNext(e);
			}
		}


		void OnDeviceDiscovered(object sender, DeviceEventArgs args)
		{
			AddOrUpdateDevice(args.Device);
		}

		void AddOrUpdateDevice(IDevice device)
		{
			// Devices are matched by Id, so a device seen again updates its existing row and is
			// never added twice.
			var vm = DeviceResults.FirstOrDefault(d => d.Device.Id == device.Id);
			if (vm != null)
			{
				vm.TrySet(device);//update
				return;
			}

			vm = new ScanResultViewModel();
			vm.TrySet(device);//update
			DeviceResults.Add(vm);
		}
		public ConnectViewModel(INavigationService navigationService, IUserDialogs dialogs)
		{
			ScanToggle = ReactiveCommand.Create(
				() =>
			  {
				  if (IsScanning)
				  {
					  IsScanning = false;
					  _cancellationTokenSource?.Cancel();
					  if (App.CN)
						  CmdName = "扫描";
					  else
						  CmdName = "Scan";

				  }
				  else
				  {
					  IsScanning = true;
					  if (App.CN)
						  CmdName = "停止";
					  else
						  CmdName = "Stop";

					  // The scan runs as fire-and-forget async void, so it hands its own failure to
					  // the app's exception handler; the command does not see it.
					  ScanForDevices();
				  }
			  });
		}

		public override void OnNavigatingTo(INavigationParameters parameters)
		{
			// Registration happens on every navigation to the page; each handler is removed first,
			// so returning to it does not add the same handlers to the adapter again.
			base.OnNavigatedTo(parameters);
			adapter = CrossBluetoothLE.Current.Adapter;
			adapter.DeviceDiscovered -= OnDeviceDiscovered;
			adapter.DeviceDisconnected -= OnDeviceDisconnected;
			adapter.DeviceConnectionLost -= OnDeviceConnectionLost;
			adapter.DeviceDiscovered += OnDeviceDiscovered;
			adapter.DeviceDisconnected += OnDeviceDisconnected;
			adapter.DeviceConnectionLost += OnDeviceConnectionLost;

			Title = adapter.ToString() ?? "";
		}

		private void OnDeviceConnectionLost(object sender, DeviceErrorEventArgs e)
		{
			var isConnected = false;
			foreach (var device in DeviceResults)
			{
				// Connection state is recomputed for every row from the device's own state, so if
				// any device is still connected, the app stays marked as connected.
				device.IsConnected = device.Device.State == Plugin.BLE.Abstractions.DeviceState.Connected;
				if (device.IsConnected)
				{
					isConnected = true;
				}
			}

			App.isConnected = isConnected;
			// The app is flagged as lost only when no listed device remains connected.
			App.isConnectedLost = !isConnected;
		}

		private void OnDeviceDisconnected(object sender, DeviceEventArgs e)
		{
			var isConnected = false;
			foreach (var device in DeviceResults)
			{
				device.IsConnected = device.Device.State == Plugin.BLE.Abstractions.DeviceState.Connected;
				if (device.IsConnected) 
				{
					isConnected = true;
				}
			}

			App.isConnected = isConnected;
		}

		public override void OnAppearing()
		{
			base.OnAppearing();

			// The toggle and its label follow the adapter, so a scan that is still running shows
			// Stop.
			IsScanning = adapter.IsScanning;

			if (App.CN)
				CmdName = IsScanning ? "停止" : "扫描";
			else
				CmdName = IsScanning ? "Stop" : "Scan";

			if (App.CN)
				FileName = "升级文件：" + App.fileName;
			else
				FileName = "Update File:" + App.fileName;

			var isConnected = false;
			foreach (var device in DeviceResults)
			{
				device.IsConnected = device.Device.State == Plugin.BLE.Abstractions.DeviceState.Connected;
				if (device.IsConnected)
				{
					isConnected = true;
				}
			}

			App.isConnected = isConnected;
		}
	}
}
