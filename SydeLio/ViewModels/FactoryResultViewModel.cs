/*
 * Holds a factory test outcome for display: a pass flag with its inverse and a PASSED or FAILED
 * title, the list of failing device replies, and the image names for the two result icons.
 */
using SydeLio.ModelsApi;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace SydeLio.ViewModels
{
    public class FactoryResultViewModel : SimpleBaseViewModel
    {
		// Definition of Variables
		bool successful;
		List<FactoryDeviceReply> additionalInfo;

		public bool Successful
		{
			get { return successful; }
			set
			{
				SetProperty(ref successful, value);
				// Failed and Title are computed from Successful, so their change notices are
				// raised here to let bindings refresh.
				OnPropertyChanged("Failed");
				OnPropertyChanged("Title");
			}
		}
		public bool Failed { get { return !Successful; } }
		public String Title
		{
			get
			{
				if (!Successful)
				{
					return "FAILED";
				}
				return "PASSED";
			}
		}

		public List<FactoryDeviceReply> BadFields
		{
			get { return additionalInfo; }
			set { SetProperty(ref additionalInfo, value); }
		}

		public string DisplayOKURL { get { return "checkmark_512.png"; } }
		public string DisplayBadURL { get { return "error_512.png"; } }
    }
}
