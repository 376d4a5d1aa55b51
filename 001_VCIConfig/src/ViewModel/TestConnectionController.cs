using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using Task = System.Threading.Tasks.Task;
using Wpf = VocomViewModel.Wpf;
using LangRes = VCIConfig.LangResources;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using VCIConfig.ComTest;

namespace VCIConfig.ViewModel
{
	/// <summary>
	/// Contoller for the communication test.
	/// </summary>
	/// <remarks>
	/// Create a new object and start the test with the start command of <see cref="ViewModel"/>.
	/// Use <see cref="IDisposable.Dispose"/> to stop the communication test.
	/// </remarks>
	internal class TestConnectionController : IDisposable
	{
		/// <summary>
		/// First CAN channel.
		/// </summary>
		private const int CHANNEL_CAN1 = 0;
		/// <summary>
		/// Second CAN channel.
		/// </summary>
		private const int CHANNEL_CAN2 = 1;
		#region Com tests
		/// <summary>
		/// Indices of the com tests in <see cref="ComTestConfigs.comTestItems"/>.
		/// </summary>
		private enum ComTest
		{
			/// <summary>
			/// <see cref="Obd2ItemViewModels.CAN1"/>
			/// </summary>
			Can1AutoBaud = 0,
			/// <summary>
			/// <see cref="Obd2ItemViewModels.CAN1"/>
			/// </summary>
			Can1TesterPresent,
			/// <summary>
			/// <see cref="Obd2ItemViewModels.CAN2"/>
			/// </summary>
			Can2AutoBaud,
			/// <summary>
			/// <see cref="Obd2ItemViewModels.CAN2"/>
			/// </summary>
			Can2TesterPresent,
			/// <summary>
			/// <see cref="Obd2ItemViewModels.DoIPTypeUnknown"/>
			/// </summary>
			EthernetTypeNeutral,
			/// <summary>
			/// <see cref="Obd2ItemViewModels.DoIPTypeA"/>
			/// </summary>
			EthernetA,
			/// <summary>
			/// <see cref="Obd2ItemViewModels.DoIPTypeB"/>
			/// </summary>
			EthernetB,
			/// <summary>
			/// <see cref="Obd2ItemViewModels.J1708"/>
			/// </summary>
			J1708,
		}

		/// <summary>
		/// Class with a COM test and the view model instance to represent the test state.
		/// </summary>
		private class ComTestItem
		{
			/// <summary>
			/// Reference to this com test.
			/// </summary>
			public VCIConfig.ComTest.I_ComTest ComTest { get; set; }
			/// <summary>
			/// DLL parameters of the com test.
			/// </summary>
			public VCIConfig.ComTest.I_ComTestParams ComTestParams { get; set; }
			/// <summary>
			/// View model of the result of this test.
			/// </summary>
			public Obd2ConnectorItemViewModel ViewModel { get; set; }
			/// <summary>
			/// Update the <see cref="ViewModel"/> on failure.
			/// </summary>
			/// <remarks>
			/// This is <c>false</c> for the auto baud tests,
			/// which are followed by a tester present test on failure.
			/// </remarks>
			public bool UpdateViewOnFail { get; set; } = true;
			/// <summary>
			/// Run the test.
			/// </summary>
			/// <returns>success or failure</returns>
			public bool RunTest() => ComTest.Run(ComTestParams);
			/// <summary>
			/// If <c>true</c>, check if DoIP type A is detected and maybe disable this test.
			/// </summary>
			/// <remarks>
			/// This is <c>true</c> for COM tests that target CAN2.
			/// If DoIP type A is detected, the CAN2 test is disabled because it shares the pins.
			/// </remarks>
			public bool DoIPTypeAAwareness { get; set; } = false;
			/// <summary>
			/// Message shown in the result view if the test is disabled.
			/// </summary>
			public string DisabledText { get; set; } = null;
		}

		/// <summary>
		/// Container for all COM tests for one test pass.
		/// </summary>
		/// <remarks>
		/// Create a new object to initialize all COM tests for one test pass.
		/// Use <see cref="IDisposable.Dispose"/> to destroy the COM tests after all test passes finished.
		/// </remarks>
		private class ComTestConfigs : IDisposable
		{
			/// <summary>
			/// Contains all COM test configurations.
			/// </summary>
			/// <remarks>
			/// The array is set to null on destruction.
			/// </remarks>
			private ComTestItem[] comTestItems;
			/// <summary>
			/// <c>true</c> if one test pass is with continuous traffic.
			/// </summary>
			public bool Continuous { get; }
			/// <summary>
			/// The detected Ethernet configuration.
			/// See <see cref="SetDoipState"/> for how to set this value.
			/// </summary>
			public DoIPEthernetDetection DoipState { get; private set; }
			/// <summary>
			/// Condition flag to delay tests until DoIP detection is finished.
			/// </summary>
			private readonly ManualResetEventSlim DoipDetectionFinished = new ManualResetEventSlim();
			/// <summary>
			/// Condition flag if DoIP type A is not detected.
			/// </summary>
			/// <remarks>
			/// This flag is reset while DoIP type A is detected.
			/// Disabled tests wait until it is set again.
			/// </remarks>
			private readonly ManualResetEventSlim DoipTypeANotDetected = new ManualResetEventSlim();

			/// <summary>
			/// Create a new instance.
			/// </summary>
			/// <param name="device"></param>
			/// <param name="continuous"> <c>true</c> if one test pass is with continuous traffic.
			/// <see cref="Continuous"/> </param>
			/// <param name="viewModels"></param>
			public ComTestConfigs(VocomDevices.Device device, bool continuous, Obd2ItemViewModels viewModels)
			{
				Continuous = continuous;
				// Starts with detection pending, so CAN2 tests block in IsTestDisabled until
				// PerformEthernetComTests reports the first Ethernet type.
				SetTestStateStarting();
				// CAN1 and CAN2 each get their own test object, because their loops run in
				// parallel; auto baud and tester present on one channel share it, since they run
				// one after the other.
				VCIConfig.ComTest.I_ComTest comTestCAN = new VCIConfig.ComTest.ComTestImpl_CAN();
				VCIConfig.ComTest.I_ComTest comTestCAN2 = new VCIConfig.ComTest.ComTestImpl_CAN();
				VCIConfig.ComTest.I_ComTest comTestEthernet = new VCIConfig.ComTest.ComTestImpl_DoIP();
				// The three Ethernet items share one test and one parameter object; only the item
				// matching the detected type is run.
				VCIConfig.ComTest.I_ComTestParams comTestParamsEthernet = new VCIConfig.ComTest.ComTestParamsImpl(device.SerialNumber);
				// The order must match the ComTest enum, because GetComTest indexes this array by
				// the enum value.
				comTestItems = new ComTestItem[]{
					// CAN channel 1
					new ComTestItem(){
							// Auto baud failure is not shown, because the tester present test
							// follows and reports the result.
							ComTest = comTestCAN,
							ComTestParams = new VCIConfig.ComTest.ComTestParamsImpl(device.SerialNumber) {
									Channel = CHANNEL_CAN1, // first channel
									Baudrate = 0, // autobaud
									BaudrateLegend = LangRes.Resources.ConnectionTest_LabelKBitBaudRateLegend?.Trim(),
									BaudrateFactor = 1000
								},
							ViewModel = viewModels.CAN1,
							UpdateViewOnFail = false
						},
					new ComTestItem(){
							ComTest = comTestCAN,
							ComTestParams = new VCIConfig.ComTest.ComTestParamsImpl(device.SerialNumber) {
									Channel = CHANNEL_CAN1, // first channel
									Baudrate = 500000, // 500 kBit/s
									BaudrateLegend = LangRes.Resources.ConnectionTest_LabelKBitBaudRateLegend?.Trim(),
									BaudrateFactor = 1000
								},
							ViewModel = viewModels.CAN1,
						},

					// CAN channel 2 (OBD 3 & 11)
					new ComTestItem(){
							ComTest = comTestCAN2,
							ComTestParams = new VCIConfig.ComTest.ComTestParamsImpl(device.SerialNumber) {
									Channel = CHANNEL_CAN2, // second CAN channel (OBD)
									Baudrate = 0, // autobaud
									BaudrateLegend = LangRes.Resources.ConnectionTest_LabelKBitBaudRateLegend?.Trim(),
									BaudrateFactor = 1000
							},
							DoIPTypeAAwareness = true,
							DisabledText = LangRes.Resources.ConnectionTest_MessageCAN2Blocked,

							ViewModel = viewModels.CAN2,
							UpdateViewOnFail = false // CAN2 is only shown on success
						},
					new ComTestItem(){
							ComTest = comTestCAN2,
							ComTestParams = new VCIConfig.ComTest.ComTestParamsImpl(device.SerialNumber) {
									Channel = CHANNEL_CAN2, // second CAN channel (OBD)
									Baudrate = 500000, // 500 kBit/s
									BaudrateLegend = LangRes.Resources.ConnectionTest_LabelKBitBaudRateLegend?.Trim(),
									BaudrateFactor = 1000
							},
							DoIPTypeAAwareness = true,
							DisabledText = LangRes.Resources.ConnectionTest_MessageCAN2Blocked,

							ViewModel = viewModels.CAN2,
						},

					// Ethernet available
					new ComTestItem(){
							ComTest = comTestEthernet,
							ComTestParams = comTestParamsEthernet,
							ViewModel = viewModels.DoIPTypeUnknown,
						},
					new ComTestItem(){
							ComTest = comTestEthernet,
							ComTestParams = comTestParamsEthernet,
							ViewModel = viewModels.DoIPTypeA,
						},
					new ComTestItem(){
							ComTest = comTestEthernet,
							ComTestParams = comTestParamsEthernet,
							ViewModel = viewModels.DoIPTypeB,
						},

					// J1708 network
					new ComTestItem(){
							ComTest = new VCIConfig.ComTest.ComTestImpl_J1708(),
							DisabledText = LangRes.Resources.ConnectionTest_MessageJ1708Blocked,
							ComTestParams = new VCIConfig.ComTest.ComTestParamsImpl(device.SerialNumber) {
									BaudrateLegend = LangRes.Resources.ConnectionTest_LabelBitBaudRateLegend?.Trim(),
								},
							ViewModel = viewModels.J1708,
						},
				};
			}

			/// <summary>
			/// Release all COM tests.
			/// </summary>
			public void Dispose()
			{
				SetTestStateStopping();
				foreach (var comTestItem in comTestItems)
				{
					(comTestItem.ComTest as IDisposable)?.Dispose();
					// Shared test and parameter objects appear in several items and so are
					// disposed more than once.
					comTestItem.ComTestParams?.Dispose();
				}
				// After this, GetComTest throws; all test threads must have finished, which
				// StartComTests ensures by waiting before the using block ends.
				comTestItems = null;
			}

			/// <summary>
			/// Get the COM test device parameters.
			/// </summary>
			/// <param name="index"></param>
			/// <returns></returns>
			public ComTestItem GetComTest(ComTest index) => comTestItems[(int)index];

			/// <summary>
			/// Initialize the COM test environment.
			/// </summary>
			public void SetTestStateStarting()
			{ SetDoipState(DoIPEthernetDetection.Starting); }
			/// <summary>
			/// Finalize the COM test environment.
			/// </summary>
			public void SetTestStateStopping()
			{
				// Both events are set so every thread blocked in IsTestDisabled wakes up; without
				// this Task.WaitAll in StartComTests would never return.
				DoipTypeANotDetected.Set();
				DoipDetectionFinished.Set();
			}

			/// <summary>
			/// Set the result of the DoIP detection.
			/// </summary>
			/// <param name="doipState"></param>
			public void SetDoipState(DoIPEthernetDetection doipState)
			{
				DoipState = doipState;
				// Reset on Starting so CAN2 tests wait for the first detection result instead of
				// reading a stale state.
				if (doipState == DoIPEthernetDetection.Starting) DoipDetectionFinished.Reset();
				else
				{
					// Only type A blocks CAN2; type B, not detected and other results all release
					// waiting CAN2 tests.
					bool typeATest = doipState == DoIPEthernetDetection.TypeA;
					// type A test restarts or stops
					if (typeATest) DoipTypeANotDetected.Reset();
					// type A test stops or type B test restarts
					else DoipTypeANotDetected.Set();
					// Set last, after DoipState and the type A event are updated, so a waiting
					// test that wakes always sees the new state.
					DoipDetectionFinished.Set();
				}
			}

			/// <summary>
			/// Check Ethernet type and system state to disable tests that share the pins of DoIP type A.
			/// </summary>
			/// <remarks>
			/// Wait until DoIP type A is no longer detected if the system state is type A.
			/// </remarks>
			/// <param name="item"></param>
			/// <param name="disableTestAction">Functor on disabled test, to set a message in the result view.</param>
			/// <returns></returns>
			public bool IsTestDisabled(ComTestItem item, Action disableTestAction)
			{
				if (item.DoIPTypeAAwareness)
				{ // wait for system state is type A, B or none
					// Bounded wait of 2 s: if detection never finishes, the test proceeds with
					// whatever DoipState holds, which may still be Starting, and then runs rather
					// than being disabled.
					DoipDetectionFinished.Wait(2 * 1000/*ms*/);
					// the Ethernet type is A
					if (DoipState == DoIPEthernetDetection.TypeA)
					{
						// call before waiting, the function is asynchronous
						disableTestAction?.Invoke();

						// Wait until the Ethernet type A test signals finished or the system state changed.
						// This event is always signaled at the end of the tests.
						DoipTypeANotDetected.Wait();
						// Returning true makes the caller report failure without running the test,
						// so the CAN loops stop retrying once DoIP type A held the pins.
						return true;
					}
				}
				// Do not disable this test.
				return false;
			}
		}

		/// <summary>
		/// View models for the different Obd2 connection tests.
		/// </summary>
		public class Obd2ItemViewModels : IDisposable
		{
			/// <summary>
			/// Can 1 test view model.
			/// </summary>
			public Obd2ConnectorItemViewModel CAN1 { get; }
			/// <summary>
			/// Can 2 test view model.
			/// </summary>
			public Obd2ConnectorItemViewModel CAN2 { get; }
			/// <summary>
			/// J1708 test view model.
			/// </summary>
			public Obd2ConnectorItemViewModel J1708 { get; }
			/// <summary>
			/// DoIP test view model with unknown type.
			/// </summary>
			public Obd2ConnectorItemViewModel DoIPTypeUnknown { get; }
			/// <summary>
			/// DoIP type A test view model.
			/// </summary>
			public Obd2ConnectorItemViewModel DoIPTypeA { get; }
			/// <summary>
			/// DoIP type B test view model.
			/// </summary>
			public Obd2ConnectorItemViewModel DoIPTypeB { get; }
			/// <summary>
			/// ISO9141 test view model.
			/// </summary>
			public Obd2ConnectorItemViewModel ISO9141 { get; }
			/// <summary>
			/// OBD1 pin view model.
			/// </summary>
			public Obd2ConnectorItemViewModel OBD1 { get; }
			/// <summary>
			/// OBD8 pin view model.
			/// </summary>
			public Obd2ConnectorItemViewModel OBD8 { get; }
			/// <summary>
			/// OBD16 pin view model.
			/// </summary>
			public Obd2ConnectorItemViewModel OBD16 { get; }

			/// <summary>
			/// List with all view models, each of them is combined with the Obd voltage pins.
			/// </summary>
			public IEnumerable<Obd2ConnectorItemViewModel> AllItems { get; }

			/// <summary>
			/// All view models with <see cref="Obd2ConnectorItemViewModel.IsInterface"/>.
			/// These view model items are Obd connectors.
			/// </summary>
			public IEnumerable<Obd2ConnectorItemViewModel> InterfaceItems
				=> AllItems.Where(item => item.IsInterface);

			/// <summary>
			/// Create a list of all Obd2 connection tests.
			/// </summary>
			public Obd2ItemViewModels()
			{
				var items = new List<Obd2ConnectorItemViewModel>();
				items.Add(CAN1 = new Obd2ConnectorItemViewModel(LangRes.Resources.ConnectionTest_LabelCAN1, PinColor.CAN1, 6, 14));
				items.Add(CAN2 = new Obd2ConnectorItemViewModel(LangRes.Resources.ConnectionTest_LabelCAN2, PinColor.CAN2, 3, 11));
				items.Add(J1708 = new Obd2ConnectorItemViewModel(LangRes.Resources.ConnectionTest_LabelJ1708, PinColor.J1708, 12, 13));
				// The unknown type lists the pins of both type A (3, 11, 12, 13) and type B (1, 9,
				// 12, 13), so CAN2 pins 3/11 and J1708 pins 12/13 overlap with DoIP.
				items.Add(DoIPTypeUnknown = new Obd2ConnectorItemViewModel(LangRes.Resources.ConnectionTest_LabelEthernet, PinColor.DoIP, 1, 9, 3, 11, 12, 13));
				items.Add(DoIPTypeA = new Obd2ConnectorItemViewModel(LangRes.Resources.ConnectionTest_LabelEthernetTypeA, PinColor.DoIP, 3, 11, 12, 13));
				items.Add(DoIPTypeB = new Obd2ConnectorItemViewModel(LangRes.Resources.ConnectionTest_LabelEthernetTypeB, PinColor.DoIP, 1, 9, 12, 13));
				items.Add(ISO9141 = new Obd2ConnectorItemViewModel(LangRes.Resources.ConnectionTest_LabelISO9141, PinColor.ISO9141, 7, 15));
				// Pin-only items carry no label and get Priority 1 for the colour view.
				items.Add(OBD1 = new Obd2ConnectorItemViewModel(string.Empty, PinColor.OBD1, 1) { PinOnly = true, Priority = 1 });
				items.Add(OBD8 = new Obd2ConnectorItemViewModel(string.Empty, PinColor.OBD8, 8) { PinOnly = true, Priority = 1 });
				items.Add(OBD16 = new Obd2ConnectorItemViewModel(string.Empty, PinColor.OBD16, 16) { PinOnly = true, Priority = 1 });
				AllItems = items;
				DoIPTypeUnknown.DummyDescription = string.Join(Environment.NewLine, LangRes.Resources.ConnectionTest_LabelEthernetTypeA, LangRes.Resources.ConnectionTest_LabelEthernetTypeB);
				// The fixed text reads "1,000" with a group separator, not the current culture's
				// format.
				DoIPTypeUnknown.DummyBaudrate = "1,000 " + LangRes.Resources.ConnectionTest_LabelKBitBaudRateLegend;
				DoIPTypeUnknown.DummyResult = LangRes.Resources.ConnectionTest_MessageCAN2Blocked;
			}

			/// <summary>
			/// Dispose the content of <see cref="AllItems"/>, not the variable <see cref="AllItems"/> itself.
			/// </summary>
			public void Dispose()
			{
				// The cast holds because the constructor always assigns a List to AllItems.
				var items = (List<Obd2ConnectorItemViewModel>)AllItems;
				foreach (var item in items)
				{
					(item as IDisposable)?.Dispose();
				}
				items.Clear();
			}
		}
		#endregion // Com tests

		/// <summary>
		/// Background task, the testing thread.
		/// </summary>
		private Task m_tTestTask;
		/// <summary>
		/// Stops the testing thread task.
		/// </summary>
		private CancellationTokenSource m_ctsCancelTestToken;

		/// <summary>
		/// Access for the test view: properties, commands.
		/// </summary>
		public TestConnectionViewModel ViewModel { get; }

		private readonly Obd2ConnectorItemViewModel.RefreshCommand refreshCommand;

		/// <summary>
		/// Access for the <see cref="VocomDevices.Device"/> interface: COM test.
		/// </summary>
		public VocomDevices.Device CurrentDevice { get; }

		/// <summary>
		/// View and COM test data items.
		/// </summary>
		public Obd2ItemViewModels Items { get; }

		/// <summary>
		/// Index of the DoIP item is <see cref="TestConnectionViewModel.Items"/>,
		/// if the DoIP item is visible.
		/// </summary>
		private readonly int doipIndex;

		/// <summary>
		/// <c>true</c> after <see cref="Dispose(bool)"/> was called.
		/// </summary>
		private bool disposed;

		/// <summary>
		/// Create the controller for the passed device.
		/// </summary>
		/// <param name="dmDevice"></param>
		public TestConnectionController(VocomDevices.Device dmDevice)
		{
			CurrentDevice = dmDevice;
			Items = new Obd2ItemViewModels();
			ViewModel = new TestConnectionViewModel(
				Items,
				new[] {
					Items.CAN1,
					Items.CAN2,
					Items.J1708,
					Items.DoIPTypeUnknown
				}
			) { StartCommand = new Wpf.RelayCommand(ExecuteStartCommand, CanExecuteStartCommand) };
			// SelectEthernetItem swaps the detected Ethernet item in at this index, so the DoIP
			// placeholder must stay in the view list.
			doipIndex = ViewModel.Items.IndexOf(Items.DoIPTypeUnknown);

			// Without a DoIP interface the Ethernet items get no refresh button, and
			// RefreshCommand.None stands in so the command checks need no null tests.
			if (CurrentDevice.HasDoIPInterface)
			{
				// DoIP test
				refreshCommand = new Obd2ConnectorItemViewModel.RefreshCommand()
				{
					Command = new Wpf.SimpleCommand(TriggerDoipDetection),
					ToolTip = LangRes.Resources.ToolTipConnectionTestTriggerDoipDetection,
					IsEnabled = true,
					Visibility = Visibility.Visible
				};
				Items.DoIPTypeUnknown.Refresh = refreshCommand;
				Items.DoIPTypeA.Refresh = refreshCommand;
				Items.DoIPTypeB.Refresh = refreshCommand;
			}
			else
			{
				// No DoIP
				refreshCommand = Obd2ConnectorItemViewModel.RefreshCommand.None;
			}
		}

		/// <summary>
		/// Stop observation of device interface, shutdown test threads.
		/// </summary>
		/// <param name="disposing"></param>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					// Only a running test is cancelled; the wait is capped at 30 s, and an
					// exception from the task, such as one from a failed test, is swallowed so
					// disposal goes on.
					if (ViewModel.IsTesting)
					{
						// Stop the test and wait until finished.
						m_ctsCancelTestToken?.Cancel();
						try
						{
							m_tTestTask?.Wait(30 * 1000/*ms*/);
						}
						catch { }
					}

					ViewModel.Dispose();
					Items.Dispose();
				}
				disposed = true;
			}
		}
		/// <summary>
		/// Destroy all resources.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Check the command parameter.
		/// </summary>
		/// <param name="parameter"></param>
		/// <returns><c>true</c> if the <c>"CONTINUOUS"</c> test pass is selected.</returns>
		private static bool IsContinuous(object parameter)
		{
			return (parameter as string) == "CONTINUOUS";
		}

		#region command state
		/// <summary>
		/// Checks whether the start and stop commands are available.
		/// </summary>
		/// <param name="parameter"></param>
		/// <returns>Execute commands conditions.</returns>
		private bool CanExecuteStartCommand(object parameter)
		{
			// The refresh button is enabled under the same conditions as starting a test, so
			// detection and tests never run at once.
			refreshCommand.IsEnabled =
				!refreshCommand.IsRunning
				&& !ViewModel.IsTesting
				&& m_tTestTask == null
				&& (CurrentDevice?.CanExecute ?? false)
				&& CurrentDevice?.State == LorreLor.Data.State.DEVICE;
			// While testing, only the button with the same mode as the running pass stays active,
			// so it works as the stop button until cancel is requested.
			bool result =
				!refreshCommand.IsRunning
				&& (ViewModel.IsTesting ?
					IsContinuous(parameter) == ViewModel.IsTestingContinuous
					&& !(m_ctsCancelTestToken?.IsCancellationRequested ?? false)
				: m_tTestTask == null
					&& (CurrentDevice?.CanExecute ?? false)
					&& CurrentDevice?.State == LorreLor.Data.State.DEVICE);
			return result;
		}
		#endregion // command state

		/// <summary>
		/// Start test now.
		/// </summary>
		/// <remarks>
		/// Handles the start command to do a single or continuous test,
		/// or stops a running test.
		/// </remarks>
		/// <param name="parameter"></param>
		private void ExecuteStartCommand(object parameter)
		{
			// A running DoIP detection blocks the start command, because both use the device.
			if (refreshCommand.IsRunning)
				return; // e.g. run DoIP type detection

			if (ViewModel.IsTesting == false)
			{
				bool continuous = IsContinuous(parameter);
				// A new token source for each pass; the old one is not reused once cancelled.
				m_ctsCancelTestToken = new CancellationTokenSource();
				ViewModel.SetViewStarted(continuous, Items.InterfaceItems);
				// Start test thread with continuous traffic or not.
				m_tTestTask = Task.Run(() =>
				{
					StartComTests(continuous);
				}, m_ctsCancelTestToken.Token);
			}
			else
			{
				m_ctsCancelTestToken?.Cancel();
			}
		}

		#region Ethernet detection
		/// <summary>
		/// Request DoIP configuration.
		/// </summary>
		public async void TriggerDoipDetection()
		{
			await GetDoIPConfiguration(true);
		}

		/// <summary>
		/// Get DoIP configuration of the device and wait until detection finished.
		/// </summary>
		/// <remarks>
		/// This method can trigger an explicit DoIP detection before reading the configuration.
		/// </remarks>
		/// <param name="triggerDoipDetection"></param>
		/// <returns></returns>
		public async Task GetDoIPConfiguration(bool triggerDoipDetection = false)
		{
			// The detection is skipped during a test, because PerformEthernetComTests already
			// reads the configuration in its loop.
			if (ViewModel.IsTesting)
				return;
			try
			{
				refreshCommand.IsRunning = true;
				ViewModel.InvalidateRequerySuggested();
				Items.DoIPTypeUnknown.IsSelected = true;
				Items.DoIPTypeA.IsSelected = true;
				Items.DoIPTypeB.IsSelected = true;
				await Task.Run(async () =>
				{
					using (var doipTest = new VCIConfig.ComTest.ComTestImpl_DoIP())
					{
						using VCIConfig.ComTest.I_ComTestParams doipParams = new VCIConfig.ComTest.ComTestParamsImpl(CurrentDevice?.SerialNumber);
						
						// Short-circuit: the detection is only triggered on request; started is
						// false otherwise, so no delay follows.
						bool started = triggerDoipDetection && doipTest.TriggerDoIPDetection(doipParams);

						if (started)
						{
							// wait for the triggered detection
							await Task.Delay(2 * 1000);
						}

						GetDoIPConfiguration(doipTest, doipParams);
					}
				});
			}
			finally
			{
				Items.DoIPTypeUnknown.IsSelected = false;
				Items.DoIPTypeA.IsSelected = false;
				Items.DoIPTypeB.IsSelected = false;
				refreshCommand.IsRunning = false;
				ViewModel.InvalidateRequerySuggested();
			}
		}

		/// <summary>
		/// Get and analyze the DoIP configuration of the device.
		/// </summary>
		/// <param name="doipTest"></param>
		/// <param name="doipParams"></param>
		/// <returns></returns>
		private DoIPEthernetDetection GetDoIPConfiguration(VCIConfig.ComTest.ComTestImpl_DoIP doipTest, VCIConfig.ComTest.I_ComTestParams doipParams)
		{
			// Devices without DoIP never query the interface and are treated as having no Ethernet
			// connected.
			var configurationEthernet = CurrentDevice.HasDoIPInterface ? doipTest.GetDoIPConfiguration(doipParams) : DoIPEthernetDetection.NotDetected;
			switch (configurationEthernet)
			{
				case DoIPEthernetDetection.NotDetected:
					// With no Ethernet, J1708 and ISO9141 are free again; true keeps earlier
					// results and only clears NotDetected or NotSupported states.
					SetNotTested(Items.ISO9141, true);
					SetNotTested(Items.J1708, true);
					SetNotDetected(Items.DoIPTypeUnknown);
					SetNotDetected(Items.DoIPTypeA);
					SetNotDetected(Items.DoIPTypeB);
					SelectEthernetItem(Items.DoIPTypeUnknown);
					break;
				case DoIPEthernetDetection.TypeA:
					// Both Ethernet types use pins 12 and 13, so J1708 is shown as blocked.
					SetNotDetected(Items.J1708, LangRes.Resources.ConnectionTest_MessageJ1708Blocked);
					SetNotDetected(Items.ISO9141);
					SetNotTested(Items.DoIPTypeUnknown);
					SetNotTested(Items.DoIPTypeA, true);
					SetNotDetected(Items.DoIPTypeB);
					SelectEthernetItem(Items.DoIPTypeA);
					break;
				case DoIPEthernetDetection.TypeB:
					SetNotDetected(Items.J1708, LangRes.Resources.ConnectionTest_MessageJ1708Blocked);
					SetNotDetected(Items.ISO9141);
					SetNotTested(Items.DoIPTypeUnknown);
					SetNotDetected(Items.DoIPTypeA);
					SetNotTested(Items.DoIPTypeB, true);
					SelectEthernetItem(Items.DoIPTypeB);
					break;
				default:
					SetNotDetected(Items.J1708);
					SetNotDetected(Items.ISO9141);
					SetNotDetected(Items.DoIPTypeUnknown);
					SetNotDetected(Items.DoIPTypeA);
					SetNotDetected(Items.DoIPTypeB);

					// ethernet configuration is not supported
					SelectEthernetItem(Items.DoIPTypeUnknown);
					break;
			}
			// CAN2 marked not detected while type A held its pins is reset to not tested once type
			// A is gone.
			if (configurationEthernet != DoIPEthernetDetection.TypeA
				&& Items.CAN2.State == Obd2ConnectorItemViewModel.TrafficState.NotDetected)
			{
				// hide CAN2 (was active, but is free now)
				SetNotTested(Items.CAN2);
			}
			return configurationEthernet;
		}

		/// <summary>
		/// Select the passed Ethernet item in the view.
		/// </summary>
		/// <remarks>
		/// Shows the passed item at the position of the DoIP item.
		/// </remarks>
		/// <param name="ethernetItem"></param>
		private void SelectEthernetItem(Obd2ConnectorItemViewModel ethernetItem)
		{
			ViewModel.SetItem(doipIndex, ethernetItem);
		}
		#endregion // Ethernet detection

		/// <summary>
		/// Start test with or without continuous traffic until
		/// stop request or communication lost.
		/// </summary>
		/// <param name="continuous"></param>
		private void StartComTests(bool continuous)
		{
			using (var comTests = new ComTestConfigs(CurrentDevice, continuous, Items))
			{
				// Parallel execution and wait for all COM tests
				Task.WaitAll(
					Task.Run(() => { PerformCAN1ComTest(comTests); }),
					Task.Run(() => { PerformCAN2ComTest(comTests); }),
					Task.Run(() => { PerformBroadcastConsumingComTests(comTests); }),
					Task.Run(() => { PerformEthernetComTests(comTests); })
				);

				// Reads cancellation before disposing the configs, so the view shows whether the
				// user stopped the pass.
				ViewModel.SetViewStopped(m_ctsCancelTestToken.Token.IsCancellationRequested, Items.InterfaceItems);
			}
			// Cleared only after all tests end; CanExecuteStartCommand needs it null before a new
			// pass starts.
			m_tTestTask = null;
			ViewModel.InvalidateRequerySuggested();
		}

		/// <summary>
		/// Test 1: Can 1 channel, AutoBaud or TesterPresent.
		/// </summary>
		/// <param name="comTests"></param>
		private void PerformCAN1ComTest(ComTestConfigs comTests)
		{
			PerformCANComTest(comTests, ComTest.Can1AutoBaud, ComTest.Can1TesterPresent);
		}

		/// <summary>
		/// Test 3: Can 2 channel, AutoBaud or TesterPresent.
		/// </summary>
		/// <param name="comTests"></param>
		private void PerformCAN2ComTest(ComTestConfigs comTests)
		{
			PerformCANComTest(comTests, ComTest.Can2AutoBaud, ComTest.Can2TesterPresent);
		}

		// Use AutoBaud and only if this failed, use TesterPresent,
		// so there are 2 tests with each CAN channel.
		private void PerformCANComTest(ComTestConfigs comTests, ComTest autobaudIndex, ComTest testerPresentIndex)
		{
			bool isSuccess = false;
			do
			{
				isSuccess = PerformComTest(comTests, autobaudIndex);
			} while (isSuccess && comTests.Continuous && !m_ctsCancelTestToken.Token.IsCancellationRequested);
			// Tester present only runs if auto baud never succeeded, or failed later in continuous
			// mode, and there was no cancel.
			if (isSuccess || m_ctsCancelTestToken.Token.IsCancellationRequested)
				return;
			do
			{
				PerformComTest(comTests, testerPresentIndex);
			} while (comTests.Continuous && !m_ctsCancelTestToken.Token.IsCancellationRequested);
		}

		/// <summary>
		/// Test 6..8: Ethernet detection, then the DoIP test of the
		/// detected type or the J1708 test.
		/// </summary>
		/// <param name="comTests"></param>
		private void PerformEthernetComTests(ComTestConfigs comTests)
		{
			// The EthernetB item's test object is used for detection only; all Ethernet items
			// share it.
			var testItem = comTests.GetComTest(ComTest.EthernetB);
			var comTest = (VCIConfig.ComTest.ComTestImpl_DoIP)testItem.ComTest;
			for (; ; )
			{
				// Detection runs again on each loop pass, so in continuous mode a change of
				// Ethernet type unblocks or blocks CAN2.
				comTests.SetDoipState(GetDoIPConfiguration(comTest, testItem.ComTestParams));
				switch (comTests.DoipState)
				{
					case DoIPEthernetDetection.TypeA:
						PerformComTest(comTests, ComTest.EthernetA);
						break;
					case DoIPEthernetDetection.TypeB:
						PerformComTest(comTests, ComTest.EthernetB);
						break;
					case DoIPEthernetDetection.NotDetected:
						// J1708 only runs when no Ethernet is detected, because DoIP uses the same
						// pins 12 and 13.
						Task.WaitAll(
							Task.Run(() => PerformComTest(comTests, ComTest.J1708))
						);
						break;
				}
				if (!comTests.Continuous || m_ctsCancelTestToken.Token.IsCancellationRequested)
					break;
			}
			// Releases waiting CAN2 tests; it also runs for a single pass, where a type A result
			// would block them otherwise.
			comTests.SetTestStateStopping();
		}

		private bool PerformComTest(ComTestConfigs comTests, ComTest index, Func<bool> runTest = null)
		{
			if (m_ctsCancelTestToken.Token.IsCancellationRequested)
				return false;
			var item = comTests.GetComTest(index);
			// The callback runs before the wait in IsTestDisabled, so the blocked message appears
			// while the test waits.
			if (comTests.IsTestDisabled(item, () => { SetNotDetected(item.ViewModel, item.DisabledText); }))
				return false;

			// Set view item state passed or failed.
			item.ViewModel.IsSelected = true;
			bool ret = (runTest ?? item.RunTest)();
			if (ret || item.UpdateViewOnFail)
			{
				// Show the communication test result on the view,
				// if it was successful or the view is updated on failure.
				string baudrateResult = null;
				if (ret && !string.IsNullOrEmpty(item.ComTestParams.BaudrateLegend))
				{
					if (int.TryParse(item.ComTest.GetDetectedBaudrate(), out int baudrate)
						&& baudrate > 0)
					{
						// Example: a detected 500000 with factor 1000 shows "500 kBit/s"; J1708
						// keeps factor 1, set by ComTestParamsImpl, so 9600 stays "9600".
						baudrateResult = string.Format("{0} {1}", baudrate / (float)item.ComTestParams.BaudrateFactor, item.ComTestParams.BaudrateLegend);
					}
					else if (item.ComTestParams.Baudrate > 0)
						baudrateResult = string.Format("{0} {1}", (float)item.ComTestParams.Baudrate / item.ComTestParams.BaudrateFactor, item.ComTestParams.BaudrateLegend);
				}
				item.ViewModel.SetState(
					ret ? Obd2ConnectorItemViewModel.TrafficState.Detected : Obd2ConnectorItemViewModel.TrafficState.NotDetected,
					resultText: null,
					baudrateResult,
					comTests.Continuous && !m_ctsCancelTestToken.Token.IsCancellationRequested,
					item.UpdateViewOnFail
				);
				var itemModel = item.ViewModel;
				ViewModel.SetObdColors(itemModel, !ret);
			}
			return ret;
		}

		/// <summary>
		/// Test 9: for continuous voltage updates.
		/// </summary>
		/// <param name="comTests"></param>
		private void PerformBroadcastConsumingComTests(ComTestConfigs comTests)
		{
			UpdateVoltage();
			if (comTests.Continuous)
			{
				SubscribeVoltage(true);
				// Blocks this thread until cancel, keeping voltage updates running for the whole
				// continuous pass.
				m_ctsCancelTestToken.Token.WaitHandle.WaitOne();
				SubscribeVoltage(false);
			}
		}

		#region voltage continuous property changed event
		private bool isVoltageSubscribed;
		private void OnDevicePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case nameof(CurrentDevice.OBD8mV):
				case nameof(CurrentDevice.Kl15mV):
				case nameof(CurrentDevice.Kl30mV):
					UpdateVoltage();
					break;
			}
		}

		private void SubscribeVoltage(bool subscribe)
		{
			// The flag prevents double subscription, which would call UpdateVoltage twice per
			// change.
			if (isVoltageSubscribed != subscribe && CurrentDevice != null)
			{
				isVoltageSubscribed = subscribe;
#pragma warning disable CS0618 // Type or member is obsolete
				if (subscribe)
				{
					((VocomViewModel.INotifyPropertyChangedImpl)CurrentDevice).PropertyChanged += OnDevicePropertyChanged;
				}
				else
				{
					((VocomViewModel.INotifyPropertyChangedImpl)CurrentDevice).PropertyChanged -= OnDevicePropertyChanged;
				}
#pragma warning restore CS0618 // Type or member is obsolete
			}
		}
		#endregion // voltage continuous property changed event

		/// <summary>
		/// Get voltages and send them to the voltage viewer.
		/// </summary>
		private void UpdateVoltage()
		{
			TestConnectionViewModel viewModel = ViewModel;
			// A reading under 1000 mV (1 V) counts as not connected and shows 0; a null device
			// makes the comparison false and then throws on the next line.
			var kl30Broken = CurrentDevice?.Kl15mV < 1000u; // 1V
			var kl15 = kl30Broken ? 0f : CurrentDevice.Kl15V;

			var obd8Broken = CurrentDevice?.OBD8mV < 1000u; // 1V
			var obd8 = obd8Broken ? 0f : CurrentDevice.OBD8V;

			var kl30Broken2 = CurrentDevice?.Kl30mV < 1000u; // 1V
			var kl30 = kl30Broken2 ? 0f : CurrentDevice.Kl30V;
			viewModel.UpdateVoltage(kl15, obd8, kl30);
		}

		/// <summary>
		/// Indicate a missing test connection due to unsupported interface.
		/// </summary>
		/// <param name="item"></param>
		/// <param name="resultText"></param>
		private void SetNotSupported(Obd2ConnectorItemViewModel item, string resultText = null)
		{ // Set an isolated color, overwrite previous connnection "Detected"
			ViewModel.SetObdColors(item, true);
			item.SetState(Obd2ConnectorItemViewModel.TrafficState.NotSupported, resultText);
		}
		/// <summary>
		/// Indicate a missing connected peer at the test interface.
		/// </summary>
		/// <param name="item"></param>
		/// <param name="resultText"></param>
		private void SetNotDetected(Obd2ConnectorItemViewModel item, string resultText = null)
		{ // Set an isolated color, overwrite previous connnection "Detected"
			// Ethernet items on a device without DoIP are shown as not supported rather than not
			// detected.
			if (item == Items.DoIPTypeA || item == Items.DoIPTypeB || item == Items.DoIPTypeUnknown)
			{ // The device does not support Ethernet at all, not just not-a-node
				if (!CurrentDevice.HasDoIPInterface)
				{
					SetNotSupported(item, resultText);
					return;
				}
			}
			ViewModel.SetObdColors(item, true);
			item.SetState(Obd2ConnectorItemViewModel.TrafficState.NotDetected, resultText);
		}
		/// <summary>
		/// Indicate a missing test.
		/// </summary>
		/// <param name="item"></param>
		/// <param name="ifNotTestedYet">Do not overwrite another previous test result.</param>
		private void SetNotTested(Obd2ConnectorItemViewModel item, bool ifNotTestedYet = false)
		{
			// With ifNotTestedYet, only NotSupported or NotDetected states are cleared, so a
			// detected result stays shown.
			if (ifNotTestedYet
				&& item.State != Obd2ConnectorItemViewModel.TrafficState.NotSupported
				&& item.State != Obd2ConnectorItemViewModel.TrafficState.NotDetected)
				return;
			// Set an isolated color, overwrite previous connnection "Detected"
			ViewModel.SetObdColors(item, true);
			item.SetState(Obd2ConnectorItemViewModel.TrafficState.NotTested);
		}

		private void Demo()
		{
			ViewModel.UpdateVoltage(0, 24.21f, 24.23f);
			ViewModel.SetObdColors(Items.DoIPTypeB, false);
			ViewModel.SetObdColors(Items.CAN1, false);
			ViewModel.SetObdColors(Items.CAN2, false);
			ViewModel.SetObdColors(Items.ISO9141, false);
			ViewModel.SetObdColors(Items.J1708, false);

			Items.CAN1.SetState(Obd2ConnectorItemViewModel.TrafficState.Traffic, baudRate: "500 " + LangRes.Resources.ConnectionTest_LabelKBitBaudRateLegend?.Trim());
			Items.CAN2.SetState(Obd2ConnectorItemViewModel.TrafficState.Traffic, baudRate: "250 " + LangRes.Resources.ConnectionTest_LabelKBitBaudRateLegend?.Trim());
			Items.J1708.SetState(Obd2ConnectorItemViewModel.TrafficState.Traffic, baudRate: "9600 " + LangRes.Resources.ConnectionTest_LabelBitBaudRateLegend?.Trim());
		}
	}
}
