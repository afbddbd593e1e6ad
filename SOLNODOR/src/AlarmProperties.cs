using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace SOLNODOR
{
	public class AlarmProperties
	{
		#region Properties
		/// <summary>
		/// Whether the alarm is enabled
		/// </summary>
		public bool Enabled { get; set; }
		/// <summary>
		/// The threshold required before the alarm is armed
		/// </summary>
		public double Threshold { get; set; }
		/// <summary>
		/// The event severity level that triggers the alarm
		/// </summary>
		public int Severity { get; set; }
		/// <summary>
		/// How long after the event comes about for the alarm to be valid
		/// </summary>
		public double AlarmLifetime { get; set; }
		/// <summary>
		/// The parameters defining the analytics requirements
		/// </summary>

        public AnalyticsProperties Analytics { get; set; }
		#endregion

		#region Constructors
		/// <summary>
		/// Initial instance of an AlarmProperties object
		/// </summary>
		public AlarmProperties() {
			// Creating the nested object here keeps the Equals chain from meeting a null Analytics
			// on fresh instances.
			this.Analytics = new AnalyticsProperties();
		}
		#endregion

		/// <summary>
		/// Whether two AlarmProperties instances are equal
		/// </summary>
		/// <param name="tmp_alarmprop">The AlarmProperties instance to compare against</param>
		/// <returns>True if all settings match</returns>
		public bool Equals(AlarmProperties tmp_alarmprop)
		{
			// Every setting is checked and the result is only true when all match; tmp_alarmprop
			// must not be null.
			bool e = true;

			if (this.Enabled != tmp_alarmprop.Enabled)
				e = false;

			// Doubles are compared exactly, so values that differ only by rounding, like 0.1 + 0.2
			// and 0.3, count as different.
			if (this.AlarmLifetime != tmp_alarmprop.AlarmLifetime)
				e = false;

			if (this.Severity != tmp_alarmprop.Severity)
				e = false;

			if (this.Threshold != tmp_alarmprop.Threshold)
				e = false;

			// Relies on Analytics being non-null on both sides; the constructor sets it, but the
			// public setter can replace it with null, which would throw here.
			if (!this.Analytics.Equals(tmp_alarmprop.Analytics))
				e = false;
				
			return e;
		}
		
		public class AnalyticsProperties
		{
			#region Properties
			/// <summary>
			/// Whether analytics are enabled
			/// </summary>
			public bool Enabled { get; set; }
			/// <summary>
			/// The parameters defining the bounds the alarm can be raised on
			/// </summary>
			public FiltersProperties Filters { get; set; }
			#endregion

			#region Constructors
			/// <summary>
			/// Initial instance of an AnalyticsProperties object
			/// </summary>
			public AnalyticsProperties() {
				// Same reason as for Analytics: Filters must be non-null for the comparison below.
				this.Filters = new FiltersProperties();
			}
			#endregion

			#region Internal
			internal bool Equals(AlarmProperties.AnalyticsProperties analyticsProperties)
			{
				bool e = true;

				if (this.Enabled != analyticsProperties.Enabled)
					e = false;

				// Filters may have been set to null through its public setter, and then this call
				// throws.
				if (!this.Filters.Equals(analyticsProperties.Filters))
					e = false;
				
				return e;
			}
			#endregion
				
			public class FiltersProperties
			{
				#region Properties
                /// <summary>
                /// Bounds on Person events
                /// </summary>
                public bool Person { get; set; }
                /// <summary>
                /// Bounds on Bike events
                /// </summary>
                public bool Bike { get; set; }
                /// <summary>
                /// Bounds on Vehicle events
                /// </summary>
                public bool Vehicle { get; set; }
                /// <summary>
                /// Bounds on Animal events
                /// </summary>
                public bool Animal { get; set; }
				#endregion

				/// <summary>
				/// Compares the four category flags one by one; the argument must not be null.
				/// </summary>
				internal bool Equals(AlarmProperties.AnalyticsProperties.FiltersProperties filtersProperties)
				{
					bool e = true;

					if (this.Person != filtersProperties.Person)
						e = false;

					if (this.Bike != filtersProperties.Bike)
						e = false;

					if (this.Vehicle != filtersProperties.Vehicle)
						e = false;

					if (this.Animal != filtersProperties.Animal)
						e = false;

					return e;
				}
			}
		}
	}
}
