/*
 * Describes avoidance restrictions for one FIR. The FIR and its country are set once in the
 * constructor. Closed_Always raises PropertyChanged when assigned, even if the value is unchanged.
 * The three lists can be edited in place without raising any event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GaltaRa.Common.Aviation.Navigation
{
	[Serializable]
	public class AvoidanceRule_FIR : INotifyPropertyChanged
	{
		private bool closed_always = false;

		public NAV_FIR FIR { get; private set; }
		public string Country { get; private set; }
		public bool Closed_Always
		{
			get => closed_always;
			set
			{
				closed_always = value;
				// CallerMemberName fills in "Closed_Always" as the property name.
				NotifyPropertyChanged();
			}
		}

		/// <summary>
		/// The getter always returns the same instance, so callers change its contents rather than
		/// replace it.
		/// </summary>
		public List<NAV_FIR> NotAllowedToEnterWhenFrom { get; } = new List<NAV_FIR>();
		public List<NAV_FIR> NotAllowedToEnterWhenTo { get; } = new List<NAV_FIR>();
		public List<string> ClosedForOperatorsFrom { get; } = new List<string>();

		public AvoidanceRule_FIR(NAV_FIR fir, string country)
		{
			FIR = fir;
			Country = country;
		}

		public event PropertyChangedEventHandler PropertyChanged;
		private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
