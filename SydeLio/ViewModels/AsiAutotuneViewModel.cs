/*
 * A view model for a four-step motor autotune wizard: Warning, StaticTest, SpinningTest and
 * Finish. It reads and writes numbered ASI registers through MessageService, and when the motor
 * protocol is AsiLuna, every send is preceded by a password write. Entering a test step reads the
 * controller's current values into a private model, which the page edits as strings. The start and
 * stop commands run the controller-side test, and stopping reads the tuned results back. Next
 * writes the edited values and advances only after the write batch succeeds, and SaveToFlash must
 * succeed before Finish is enabled.
 */
using SydeLio.Languages;
using SydeLio.Models;
using SydeLio.Services;
using SydeLio.Tasks;
using SydeLio.Utils;
using SydeLio.Utils.RequestHelpers;
using SydeLio.Utils.Requests;
using SydeLio.MessageBuilders;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Acr.UserDialogs;
using System.Collections.ObjectModel;

namespace SydeLio.ViewModels
{
	public class AsiAutotuneViewModel : BaseViewModel
	{
		/// <summary>
		/// Current wizard step; Next is the only code that advances it, and every page-visibility
		/// property is derived from it.
		/// </summary>
		private AutotuneProcedureStep _procedureStep;

		/// <summary>
		/// Holds raw register values as shorts: the editable motor values and the autotune results
		/// read after a static test.
		/// </summary>
		private StaticTestModel _staticTestModel = new StaticTestModel();
		private SpinningTestModel _spinningTestModel = new SpinningTestModel();

		public AsiAutotuneViewModel(INavigation n)
		{
			_nav = n;
			_procedureStep = AutotuneProcedureStep.Warning;
			IsNextEnabled = true;
			IsFinishEnabled = false;
		}

		public bool IsNextEnabled 
		{
			get => _isNextEnabled;
			set
			{
				SetProperty(ref _isNextEnabled, value);
			}
		}

		public bool IsFinishEnabled 
		{
			get => _isFinishEnabled;
			set
			{
				SetProperty(ref _isFinishEnabled, value);
			}
		}

		private Command nextCommand;
		public ICommand NextCommand => nextCommand ?? (nextCommand = new Command(Next));
		private Command finishCommand;
		public ICommand FinishCommand => finishCommand ?? (finishCommand = new Command(Finish));
		private INavigation _nav;

		private Command saveToFlashCommand;
		public ICommand SaveToFlashCommand => saveToFlashCommand ?? (saveToFlashCommand = new Command(SaveToFlash));

		private Command startStaticTest;
		public ICommand StartStaticTest => startStaticTest ?? (startStaticTest = new Command(PerformStartStaticTest));

		private Command stopStaticTest;
		public ICommand StopStaticTest => stopStaticTest ?? (stopStaticTest = new Command(PerformStopStaticTest));

		private Command startSpinningTest;
		public ICommand StartSpinningTest => startSpinningTest ?? (startSpinningTest = new Command(PerformStartSpinningTest));

		private Command stopSpinningTest;
		public ICommand StopSpinningTest => stopSpinningTest ?? (stopSpinningTest = new Command(PerformStopSpinningTest));

		// features
		private short _motorFeatures;
		/// <summary>
		/// Register 127 is kept whole so Next can change only bit 0 and write the other bits back
		/// unchanged. The read flag stops Next from writing that register before it has been loaded
		/// once.
		/// </summary>
		private bool _motorFeaturesRead;

		/// <summary>
		/// Advances the wizard. On a test step it first writes that step's values as one retried
		/// batch and awaits the batch callback through a TaskCompletionSource. On failure it
		/// returns without advancing, so the user stays on the same page and can retry.
		/// </summary>
		private async void Next()
		{
			if (_procedureStep == AutotuneProcedureStep.StaticTest)
			{
				var tcs = new TaskCompletionSource<bool>();
				var b = new RequestsBuffer(new[]
				{
					RequestHelper.CloneRequest(Request.ForwardAsiWrite, AsiFrameBuilder.BuildMessageWrite((ushort) 71, _staticTestModel.RatedMotorCurrent), true),
					RequestHelper.CloneRequest(Request.ForwardAsiWrite, AsiFrameBuilder.BuildMessageWrite((ushort) 72, _staticTestModel.RatedMotorRPM), true),
					RequestHelper.CloneRequest(Request.ForwardAsiWrite, AsiFrameBuilder.BuildMessageWrite((ushort) 74, _staticTestModel.Ls), true),
					RequestHelper.CloneRequest(Request.ForwardAsiWrite, AsiFrameBuilder.BuildMessageWrite((ushort) 75, _staticTestModel.Rs), true),
					RequestHelper.CloneRequest(Request.ForwardAsiWrite, AsiFrameBuilder.BuildMessageWrite((ushort) 78, _staticTestModel.MotorPolePairs), true),
					RequestHelper.CloneRequest(Request.ForwardAsiWrite, AsiFrameBuilder.BuildMessageWrite((ushort) 226, _staticTestModel.GearRatio), true),
				});
				b.LoadingMessage = "Writing static params...";
				b.RetriesNumber = 3;
				// Runs when the batch ends; IsCompleted false means some request still failed
				// after three tries, and the awaiting code above sees false and stays on this
				// step.
				b.PostAction = (CommunicationTask commTask, RequestsBuffer reqBuffer) =>
				{
					if (!reqBuffer.IsCompleted)
					{
						Util.ToastAlert("Failed to write static parameters from controller");
						tcs.SetResult(false);
						return;
					}
					RefreshStaticValues();
					tcs.SetResult(true);
				};
				if (MySettings.Default.MotorProtocol == (byte)Enums.BikeProtocol.AsiLuna)
				{
					MessageService.SendOnce(Request.ForwardAsiPasswordLunaWrite);
				}
				MessageService.SendBulkOnce(b);
				if (!await tcs.Task)
					return;
			}
			else if (_procedureStep == AutotuneProcedureStep.SpinningTest)
			{
				var tcs = new TaskCompletionSource<bool>();
				// If the features register was never read, for example because the entry read
				// failed, Next re-issues the reads and returns. The user must press Next again
				// once they arrive.
				if (!_motorFeaturesRead)
				{
					SendSpinningAutotuneReads();
					return;
				}
				// Only bit 0 changes: for example, 0x0005 with flip off becomes 0x0004, and with
				// flip on it stays 0x0005.
				if (FlipMotorSpinDirection)
				{
					_motorFeatures |= 0x0001; // set bit 0
				}
				else
				{
					_motorFeatures &= ~0x0001; // clear bit 0
				}
				// Register 79 is followed by eight hall registers, 80 to 87, so nine shorts are
				// written in one frame: the offset in slot 0 and the eight hall values in slots 1
				// to 8.
				var data = new short[9];
				data[0] = _spinningTestModel.MotorHallOffset;
				for (int i = 0; i < 8; i++)
				{
					// The Motor column's entries are bound to the MotorHall strings; text that is
					// not a number keeps the model's value, as the other fields do.
					if (short.TryParse(MotorHall[i], out var hall))
						_spinningTestModel.MotorHall[i] = hall;
					data[i + 1] = _spinningTestModel.MotorHall[i];
				}
				var b = new RequestsBuffer(new[]
				{
					RequestHelper.CloneRequest(Request.ForwardAsiWrite, AsiFrameBuilder.BuildMessageWrite((ushort) 127, _motorFeatures), true),
					RequestHelper.CloneRequest(Request.ForwardAsiWrite, AsiFrameBuilder.BuildMessageWrite((ushort) 79, data), true),
				});
				b.LoadingMessage = "Writing spinning params...";
				b.RetriesNumber = 3;
				b.PostAction = (CommunicationTask commTask, RequestsBuffer reqBuffer) =>
				{
					if (!reqBuffer.IsCompleted)
					{
						Util.ToastAlert("Failed to write spinning parameters from controller");
						tcs.SetResult(false);
						return;
					}
					RefreshSpinningValues();
					tcs.SetResult(true);
				};
				if (MySettings.Default.MotorProtocol == (byte)Enums.BikeProtocol.AsiLuna)
				{
					MessageService.SendOnce(Request.ForwardAsiPasswordLunaWrite);
				}
				MessageService.SendBulkOnce(b);
				if (!await tcs.Task)
					return;
			}
			// Both buttons are disabled on entry to each step: the test pages re-enable Next only
			// through a stop command, and the Finish page enables Finish only after SaveToFlash.
			_procedureStep++;
			IsNextEnabled = false;
			IsFinishEnabled = false;
			switch (_procedureStep)
			{
				case AutotuneProcedureStep.Warning:
					IsNextEnabled = true;
					break;
				case AutotuneProcedureStep.StaticTest:
					SendStaticAutotuneReads();
					break;
				case AutotuneProcedureStep.SpinningTest:
					SendSpinningAutotuneReads();
					break;
				case AutotuneProcedureStep.Finish:
					break;
			}
			RefreshAllProperties();
		}
		/// <summary>
		/// Loads the current motor values when the StaticTest page is entered.
		/// </summary>
		private void SendStaticAutotuneReads()
		{
			// Reads eight consecutive registers, 71 to 78. Register n sits at reply byte 3 + 2·(n
			// − 71); for example, register 74 is at bytes 9 and 10, and register 78 is at bytes 17
			// and 18.
			byte[] c = AsiFrameBuilder.BuildMessageRead((ushort) 71, (ushort) 8);
			byte[] w = AsiFrameBuilder.BuildMessageRead((ushort) 226, 1);
			RequestsBuffer b = new RequestsBuffer(new[] {
				RequestHelper.CloneRequest(Request.ForwardAsiRead, c, true),
				RequestHelper.CloneRequest(Request.ForwardAsiRead, w, true)
			});
			b.LoadingMessage = "Reading static params...";
			b.RetriesNumber = 3;
			b.PostAction = (CommunicationTask commTask, RequestsBuffer reqBuffer) =>
			{
				if (!reqBuffer.IsCompleted)
				{
					Util.ToastAlert("Failed to read static parameters from controller");
					return;
				}
				var motor1Bytes = reqBuffer.Models[0].Result.ReceiveBytes;
				// Values are big-endian pairs after a three-byte header: bytes 0x01 and 0x2C give
				// 1·256 + 44 = 300. The short cast wraps anything above 32767, so 0xFF 0xFF gives
				// −1 in the default unchecked context.
				_staticTestModel.RatedMotorCurrent = (short) (motor1Bytes[3] * 256 + motor1Bytes[4]);
				_staticTestModel.RatedMotorRPM = (short) (motor1Bytes[5] * 256 + motor1Bytes[6]);
				_staticTestModel.Ls = (short) (motor1Bytes[9] * 256 + motor1Bytes[10]);
				_staticTestModel.Rs = (short) (motor1Bytes[11] * 256 + motor1Bytes[12]);
				_staticTestModel.MotorPolePairs = (short) (motor1Bytes[17] * 256 + motor1Bytes[18]);
				var wheelTeethBytes = reqBuffer.Models[1].Result.ReceiveBytes;
				_staticTestModel.GearRatio = (short) (wheelTeethBytes[3] * 256 + wheelTeethBytes[4]);
				RefreshStaticValues();
			};
			if (MySettings.Default.MotorProtocol == (byte)Enums.BikeProtocol.AsiLuna)
			{
				MessageService.SendOnce(Request.ForwardAsiPasswordLunaWrite);
			}
			MessageService.SendBulkOnce(b);
		}
		/// <summary>
		/// Raises change events for every static string property, both the editable ones and the
		/// autotune results, because they all read from the same model.
		/// </summary>
		private void RefreshStaticValues()
		{
			OnPropertyChanged(nameof(RatedMotorCurrent));
			OnPropertyChanged(nameof(RatedMotorRPM));
			OnPropertyChanged(nameof(MotorRs));
			OnPropertyChanged(nameof(MotorLs));
			OnPropertyChanged(nameof(MotorPolePairs));
			OnPropertyChanged(nameof(GearRatio));
			OnPropertyChanged(nameof(AutotuneRatedRPM));
			OnPropertyChanged(nameof(AutotuneRs));
			OnPropertyChanged(nameof(AutotuneLs));
		}
		/// <summary>
		/// Loads the hall table and the features register when the SpinningTest page is entered, or
		/// again from Next when features were never read.
		/// </summary>
		private void SendSpinningAutotuneReads()
		{
			byte[] c = AsiFrameBuilder.BuildMessageRead((ushort) 79, (ushort) 9);
			byte[] f = AsiFrameBuilder.BuildMessageRead((ushort) 127, (ushort) 1);
			RequestsBuffer b = new RequestsBuffer(new[] {
				RequestHelper.CloneRequest(Request.ForwardAsiRead, c, true),
				RequestHelper.CloneRequest(Request.ForwardAsiRead, f, true)
			});
			b.LoadingMessage = "Reading spinning params...";
			b.RetriesNumber = 3;
			b.PostAction = (CommunicationTask commTask, RequestsBuffer reqBuffer) =>
			{
				if (!reqBuffer.IsCompleted)
				{
					Util.ToastAlert("Failed to read spinning parameters from controller");
					return;
				}
				var motorHallOffsetBytes = reqBuffer.Models[0].Result.ReceiveBytes;
				_spinningTestModel.MotorHallOffset = (short) (motorHallOffsetBytes[3] * 256 + motorHallOffsetBytes[4]);
				// Hall value i − 1 comes from register 79 + i at bytes 3 + 2i and 4 + 2i; for
				// example, the first hall is at bytes 5 and 6, and the eighth is at bytes 19 and
				// 20.
				for (int i = 1; i < 9; i++)
				{
					_spinningTestModel.MotorHall[i - 1] = (short) (motorHallOffsetBytes[3 + i * 2] * 256 + motorHallOffsetBytes[4 + i * 2]);
				}

				var motorFeaturesBytes = reqBuffer.Models[1].Result.ReceiveBytes;
				_motorFeatures = (short)(motorFeaturesBytes[3] * 256 + motorFeaturesBytes[4]);
				_motorFeaturesRead = true;
				// The checkbox starts from the controller's bit 0, so pressing Next without
				// touching it writes the same bit back.
				_spinningTestModel.FlipMotorSpinDirection = (_motorFeatures & 0x0001) != 0;
				RefreshSpinningValues();
			};
			if (MySettings.Default.MotorProtocol == (byte)Enums.BikeProtocol.AsiLuna)
			{
				MessageService.SendOnce(Request.ForwardAsiPasswordLunaWrite);
			}
			MessageService.SendBulkOnce(b);
		}
		private void RefreshSpinningValues()
		{
			// The bound collections are rebuilt from the model, so any hall text typed on the page
			// that Next has not yet parsed is replaced by the model's values.
			AutotuneHall = new ObservableCollection<string>(_spinningTestModel.AutotuneHall.Select(h => $"{h}"));
			MotorHall = new ObservableCollection<string>(_spinningTestModel.MotorHall.Select(h => $"{h}"));
			OnPropertyChanged(nameof(FlipMotorSpinDirection));
			OnPropertyChanged(nameof(AutotuneHall));
			OnPropertyChanged(nameof(AutotuneHallOffset));
			OnPropertyChanged(nameof(MotorHall));
			OnPropertyChanged(nameof(MotorHallOffset));
		}

		/// <summary>
		/// Re-evaluates all step-derived properties after _procedureStep changes, since they have
		/// no setters to raise their own events.
		/// </summary>
		private void RefreshAllProperties()
		{
			OnPropertyChanged(nameof(IsWarningPageEnabled));
			OnPropertyChanged(nameof(IsStaticTestPageEnabled));
			OnPropertyChanged(nameof(IsSpinningTestPageEnabled));
			OnPropertyChanged(nameof(IsFinishPageEnabled));
			OnPropertyChanged(nameof(IsNextEnabled));
			OnPropertyChanged(nameof(IsFinishEnabled));
			OnPropertyChanged(nameof(IsNextVisible));
			OnPropertyChanged(nameof(IsFinishVisible));
		}

		private void Finish()
		{
			_nav.PopAsync();
		}

		public bool IsWarningPageEnabled => _procedureStep == AutotuneProcedureStep.Warning;
		public bool IsStaticTestPageEnabled => _procedureStep == AutotuneProcedureStep.StaticTest;
		public bool IsSpinningTestPageEnabled => _procedureStep == AutotuneProcedureStep.SpinningTest;
		public bool IsFinishPageEnabled => _procedureStep == AutotuneProcedureStep.Finish;
		/// <summary>
		/// Next is shown on the first three steps and hidden on Finish, where IsFinishVisible shows
		/// the Finish button instead.
		/// </summary>
		public bool IsNextVisible
		{
			get
			{
				switch (_procedureStep)
				{
					case AutotuneProcedureStep.Warning:
					case AutotuneProcedureStep.StaticTest:
					case AutotuneProcedureStep.SpinningTest:
						return true;
					default:
						return false;
				}
			}
		}
		public bool IsFinishVisible => !IsNextVisible;

		/// <summary>
		/// Asks the user to confirm first; cancelling leaves Finish disabled. The save request is
		/// queued once, with no completion check before Finish is enabled.
		/// </summary>
		private async void SaveToFlash()
		{
			bool result = await UserDialogs.Instance.ConfirmAsync(AppResources.AsiXmlWarningText,
				AppResources.AsiXmlWarningTitle,
				AppResources.PopupOkAction,
				AppResources.PopupCancelAction);
			if (!result)
			{
				Log.Debug("User rejected the warning for writing to controller");
				return;
			}
			if (MySettings.Default.MotorProtocol == (byte)Enums.BikeProtocol.AsiLuna)
			{
				MessageService.SendOnce(Request.ForwardAsiPasswordLunaWrite);
			}
			MessageService.SendOnce(Request.ForwardAsiSaveToFlashWrite);
			IsFinishEnabled = true;
		}
		#region Test functions
		// Static test functions
		public ICommand CopyStaticAutotune => copyStaticAutotune ?? (copyStaticAutotune = new Command(PerformCopyStaticAutotune));
		private Command copyStaticAutotune;
		private bool _isNextEnabled = true;
		private bool _isFinishEnabled = true;
		private bool isStartTestButtonEnabled = true;
		/// <summary>
		/// Eight placeholder strings, so the hall grids bind to eight entries before any read
		/// arrives.
		/// </summary>
		private ObservableCollection<string> autotuneHall = new ObservableCollection<string>() { "0", "0", "0", "0", "0", "0", "0", "0" };
		private ObservableCollection<string> motorHall = new ObservableCollection<string>() { "0", "0", "0", "0", "0", "0", "0", "0" };

		/// <summary>
		/// Writes 1 to register 481 to start the static test, and disables Next until the stop
		/// command runs.
		/// </summary>
		private void PerformStartStaticTest()
		{
			IsStartTestButtonEnabled = false;
			IsNextEnabled = false;
			byte[] a = AsiFrameBuilder.BuildMessageWrite((ushort) 481, 1);
			if (MySettings.Default.MotorProtocol == (byte)Enums.BikeProtocol.AsiLuna)
			{
				MessageService.SendOnce(Request.ForwardAsiPasswordLunaWrite);
			}
			MessageService.SendOnce(RequestHelper.CloneRequest(Request.ForwardAsiWrite, a, true));
		}
		/// <summary>
		/// Writes 0 to register 481 to stop whichever test is running, then reads the static
		/// results. The results go only into the Autotune fields, and CopyStaticAutotune moves them
		/// into the editable values.
		/// </summary>
		private void PerformStopStaticTest()
		{
			IsStartTestButtonEnabled = true;
			IsNextEnabled = true;
			byte[] a = AsiFrameBuilder.BuildMessageWrite((ushort) 481, 0);
			if (MySettings.Default.MotorProtocol == (byte)Enums.BikeProtocol.AsiLuna)
			{
				MessageService.SendOnce(Request.ForwardAsiPasswordLunaWrite);
			}
			MessageService.SendOnce(RequestHelper.CloneRequest(Request.ForwardAsiWrite, a, true));

			// Reads 38 registers, 425 to 462. Rs and Ls are registers 425 and 426 at bytes 3 to 6,
			// and the rated RPM is register 425 + (77 − 3)/2 = 462 at bytes 77 and 78.
			a = AsiFrameBuilder.BuildMessageRead((ushort) 425, 38);
			RequestsBuffer b = new RequestsBuffer(new[] {
				RequestHelper.CloneRequest(Request.ForwardAsiRead, a, true)
			});
			b.LoadingMessage = "Reading static autotune params...";
			b.RetriesNumber = 3;
			b.PostAction = (CommunicationTask commTask, RequestsBuffer reqBuffer) =>
			{
				if (!reqBuffer.IsCompleted)
				{
					Util.ToastAlert("Failed to read static parameters from controller");
					return;
				}
				var bytes = reqBuffer.Models[0].Result.ReceiveBytes;
				_staticTestModel.AutotuneRs = (short) (bytes[3] * 256 + bytes[4]);
				_staticTestModel.AutotuneLs = (short) (bytes[5] * 256 + bytes[6]);
				_staticTestModel.AutotuneRatedMotorRPM = (short) (bytes[77] * 256 + bytes[78]);
				RefreshStaticValues();
			};
			if (MySettings.Default.MotorProtocol == (byte)Enums.BikeProtocol.AsiLuna)
			{
				MessageService.SendOnce(Request.ForwardAsiPasswordLunaWrite);
			}
			MessageService.SendBulkOnce(b);
		}

		// Spinning test fucntions
		private void PerformStartSpinningTest()
		{
			IsStartTestButtonEnabled = false;
			IsNextEnabled = false;
			// Value 2 in register 481 selects the spinning test; value 1 selects the static test,
			// and value 0 stops either.
			byte[] a = AsiFrameBuilder.BuildMessageWrite((ushort) 481, 2);
			if (MySettings.Default.MotorProtocol == (byte)Enums.BikeProtocol.AsiLuna)
			{
				MessageService.SendOnce(Request.ForwardAsiPasswordLunaWrite);
			}
			MessageService.SendOnce(RequestHelper.CloneRequest(Request.ForwardAsiWrite, a, true));
		}

		private void PerformStopSpinningTest()
		{
			IsStartTestButtonEnabled = true;
			IsNextEnabled = true;
			byte[] a = AsiFrameBuilder.BuildMessageWrite((ushort) 481, 0);
			if (MySettings.Default.MotorProtocol == (byte)Enums.BikeProtocol.AsiLuna)
			{
				MessageService.SendOnce(Request.ForwardAsiPasswordLunaWrite);
			}
			MessageService.SendOnce(RequestHelper.CloneRequest(Request.ForwardAsiWrite, a, true));

			// Reads 21 registers starting at 440. Only the first nine are used: the hall offset at
			// 440 and eight hall values at 441 to 448, laid out like the register 79 read.
			a = AsiFrameBuilder.BuildMessageRead((ushort) 440, 21);
			RequestsBuffer b = new RequestsBuffer(new[] {
				RequestHelper.CloneRequest(Request.ForwardAsiRead, a, true)
			});
			b.LoadingMessage = "Reading spinning autotune params...";
			b.RetriesNumber = 3;
			b.PostAction = (CommunicationTask commTask, RequestsBuffer reqBuffer) =>
			{
				if (!reqBuffer.IsCompleted)
				{
					Util.ToastAlert("Failed to read spinning autotune parameters from controller");
					return;
				}
				var bytes = reqBuffer.Models[0].Result.ReceiveBytes;
				_spinningTestModel.AutotuneHallOffset = (short) (bytes[3] * 256 + bytes[4]);
				for (int i = 1; i < 9; i++)
				{
					_spinningTestModel.AutotuneHall[i - 1] = (short) (bytes[3 + i * 2] * 256 + bytes[4 + i * 2]);
				}
				RefreshSpinningValues();
			};
			if (MySettings.Default.MotorProtocol == (byte)Enums.BikeProtocol.AsiLuna)
			{
				MessageService.SendOnce(Request.ForwardAsiPasswordLunaWrite);
			}
			MessageService.SendBulkOnce(b);
		}

		/// <summary>
		/// Start and stop buttons are mutually exclusive, so each change also notifies the derived
		/// IsStopTestButtonEnabled.
		/// </summary>
		public bool IsStartTestButtonEnabled
		{
			get => isStartTestButtonEnabled;
			set
			{
				SetProperty(ref isStartTestButtonEnabled, value);
				OnPropertyChanged(nameof(IsStopTestButtonEnabled));
			}
		}

		/// <summary>
		/// Shared setter for the numeric text fields. Text that fails to parse, such as "abc" or an
		/// empty string, and a value equal to the stored one are both ignored without an event.
		/// CallerMemberName supplies the name of the property whose setter made the call.
		/// </summary>
		private void SetValueFromString<T>(Func<T> getter, Action<T> setter, string value, TryParseDelegate<T> tryParse,
			[CallerMemberName] string propertyName = "")
		{
			if (tryParse(value, out var v) && !EqualityComparer<T>.Default.Equals(v, getter()))
			{
				setter(v);
				OnPropertyChanged(propertyName);
			}
		}
		#endregion
		public bool IsStopTestButtonEnabled => !IsStartTestButtonEnabled;

		private class StaticTestModel
		{
			public short RatedMotorRPM { get; set; }
			public short Rs { get; set; }
			public short Ls { get; set; }
			public short RatedMotorCurrent { get; set; }
			public short MotorPolePairs { get; set; }
			public short GearRatio { get; set; }
			public short AutotuneRatedMotorRPM { get; set; }
			public short AutotuneRs { get; set; }
			public short AutotuneLs { get; set; }
		}
		/// <summary>
		/// Autotune results are read-only strings; only the editable motor values have setters.
		/// </summary>
		public string AutotuneRatedRPM => $"{_staticTestModel.AutotuneRatedMotorRPM}";
		public string RatedMotorRPM
		{
			get => $"{_staticTestModel.RatedMotorRPM}";
			set
			{
				SetValueFromString(() => _staticTestModel.RatedMotorRPM, v => _staticTestModel.RatedMotorRPM = v,
					value, short.TryParse);
			}
		}
		public string AutotuneRs => $"{_staticTestModel.AutotuneRs}";
		public string MotorRs
		{
			get => $"{_staticTestModel.Rs}";
			set
			{
				SetValueFromString(() => _staticTestModel.Rs, v => _staticTestModel.Rs = v, value, short.TryParse);
			}
		}
		public string AutotuneLs => $"{_staticTestModel.AutotuneLs}";
		public string MotorLs
		{
			get => $"{_staticTestModel.Ls}";
			set
			{
				SetValueFromString(() => _staticTestModel.Ls, v => _staticTestModel.Ls = v, value, short.TryParse);
			}
		}
		public string RatedMotorCurrent
		{
			get => $"{_staticTestModel.RatedMotorCurrent}";
			set
			{
				SetValueFromString(() => _staticTestModel.RatedMotorCurrent, v => _staticTestModel.RatedMotorCurrent = v, value, short.TryParse);
			}
		}
		public string MotorPolePairs
		{
			get => $"{_staticTestModel.MotorPolePairs}";
			set
			{
				SetValueFromString(() => _staticTestModel.MotorPolePairs, v => _staticTestModel.MotorPolePairs = v, value, short.TryParse);
			}
		}
		public string GearRatio
		{
			get => $"{_staticTestModel.GearRatio}";
			set
			{
				SetValueFromString(() => _staticTestModel.GearRatio, v => _staticTestModel.GearRatio = v, value, short.TryParse);
			}
		}
		/// <summary>
		/// Copies only the three tuned values: RPM, Ls and Rs. Current, pole pairs and gear ratio
		/// stay as entered.
		/// </summary>
		private void PerformCopyStaticAutotune()
		{
			_staticTestModel.RatedMotorRPM = _staticTestModel.AutotuneRatedMotorRPM;
			_staticTestModel.Ls = _staticTestModel.AutotuneLs;
			_staticTestModel.Rs = _staticTestModel.AutotuneRs;
			RefreshStaticValues();
		}

		private class SpinningTestModel
		{
			public bool FlipMotorSpinDirection { get; set; }
			public short AutotuneHallOffset { get; set; }
			public short MotorHallOffset { get; set; }
			/// <summary>
			/// Both arrays have eight slots, matching the eight hall registers read and written by
			/// index.
			/// </summary>
			public short[] AutotuneHall { get; set; } = new short[8];
			public short[] MotorHall { get; set; } = new short[8];
		}
		/// <summary>
		/// Changing the checkbox only updates the model; the features register is written when Next
		/// leaves the spinning step.
		/// </summary>
		public bool FlipMotorSpinDirection
		{
			get => _spinningTestModel.FlipMotorSpinDirection;
			set
			{
				_spinningTestModel.FlipMotorSpinDirection = value;
				OnPropertyChanged(nameof(FlipMotorSpinDirection));
			}
		}
		public ObservableCollection<string> AutotuneHall
		{
			get => autotuneHall;
			set => SetProperty(ref autotuneHall, value);
		}

		/// <summary>
		/// Edits to these strings reach the model only when Next parses them, and entries that do
		/// not parse keep their model values.
		/// </summary>
		public ObservableCollection<string> MotorHall
		{
			get => motorHall;
			set => SetProperty(ref motorHall, value);
		}

		public string AutotuneHallOffset => $"{_spinningTestModel.AutotuneHallOffset}";

		public string MotorHallOffset
		{
			get => $"{_spinningTestModel.MotorHallOffset}";
			set
			{
				SetValueFromString(() => _spinningTestModel.MotorHallOffset, v => _spinningTestModel.MotorHallOffset = v,
					value, short.TryParse);
			}
		}

		public ICommand CopySpinningAutotune => copySpinningAutotune ?? (copySpinningAutotune = new Command(PerformCopySpinningAutotune));
		private Command copySpinningAutotune;

		/// <summary>
		/// Copies the offset and all eight hall values, then rebuilds the bound collections so the
		/// page shows them.
		/// </summary>
		private void PerformCopySpinningAutotune()
		{
			_spinningTestModel.MotorHallOffset = _spinningTestModel.AutotuneHallOffset;
			for (int i = 0; i < 8; i++)
			{
				_spinningTestModel.MotorHall[i] = _spinningTestModel.AutotuneHall[i];
			}
			RefreshSpinningValues();
		}
		/// <summary>
		/// Order matters: Next advances with ++, so each step must directly follow the one before
		/// it.
		/// </summary>
		private enum AutotuneProcedureStep
		{
			Warning,
			StaticTest,
			SpinningTest,
			Finish,
		}

		/// <summary>
		/// Matches the signature of short.TryParse, so that method group can be passed to
		/// SetValueFromString.
		/// </summary>
		public delegate bool TryParseDelegate<T>(string s, out T result);
	}
}
