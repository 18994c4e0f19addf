namespace DG.EA.BL.services
{
	using DG.DB;
	using DG.EA.BL.ItemTransactionHistory.Ports;
	using DG.DB.Utils;

	using System;


	/// <summary>
	/// Service that provides access to meter readings
	/// </summary>
	/// <seealso cref="DG.EA.BL.ItemTransactionHistory.Ports.IMeterReadingService" />
	public class MeterReadingService : IMeterReadingService
	{
		private int _equipmentid;

		/// <summary>
		/// Initializes a new instance of the <see cref="MeterReadingService"/> class.
		/// </summary>
		/// <param name="equipmentid">The equipmentid.</param>
		public MeterReadingService(int equipmentid)
		{
			_equipmentid = equipmentid;
		}

        /// <summary>
        /// Gets the meter reading for date.
        /// </summary>
        /// <param name="date">The date.</param>
        /// <param name="metertypeid">The metertypeid.</param>
        /// <returns>System.Nullable&lt;System.Int32&gt;.</returns>
		public int? GetMeterReadingForDate(DateTime date, int? metertypeid = null)
		{
			var meter = GetMeterForType(metertypeid);
			if (meter == null)
			{
				// This returns null when the equipment has no meter of the given type, or no
				// default meter when no type is given.
				return null;
			}
			var previousreading = GetPreviousReading(date, meter);
			if (previousreading == null)
			{
				return null;
			}
			MeterReading readingtouse;
			// Only the calendar date is compared; a reading from earlier the same day is used as
			// is, without an estimate.
			if (previousreading.Date.Date == date.Date)
			{
				readingtouse = previousreading;
			}
			else
			{
				var estimate = GetEstimate(date, meter, previousreading);
				if (estimate == null)
				{
					return null;
				}
				readingtouse = estimate;
			}
			// The cumulative Actual value is preferred over the Display value, which can roll
			// over.
			if (readingtouse.Actual != null)
			{
				return readingtouse.Actual;
			}
			return readingtouse.Display;
		}

        /// <summary>
        /// Takes into account rollovers non-starting reads and metadata.
        /// </summary>
        /// <param name="start">The start date for the usage.</param>
        /// <param name="end">The end date for the usage.</param>
        /// <param name="metertypeid">The meter typeid to use</param>
        /// <returns>System.Int32.</returns>
		public int GetUsage(DateTime start, DateTime end, int? metertypeid = null)
		{
			// If there is no start reading, it counts as 0. If there is no end reading, the start
			// value is used, which gives zero usage rather than a negative one.
			var startmetertype = GetMeterReadingForDate(start, metertypeid) ?? 0;
			var endmetertype = GetMeterReadingForDate(end, metertypeid) ?? startmetertype;
			return endmetertype - startmetertype;
		}

		/// <summary>
		/// Gets the estimate.
		/// </summary>
		/// <param name="date">The date to estimate</param>
		/// <param name="meter">The meter to estimate against.</param>
		/// <param name="previous">The last known reading.</param>
		/// <param name="variance">The variance percentage.</param>
		/// <returns></returns>
		private MeterReading GetEstimate(DateTime date, Meter meter, MeterReading previous, double variance = 0d)
		{
			if (meter == null)
			{
				throw new ArgumentNullException(nameof(meter));
			}
			if (previous == null)
			{
				throw new ArgumentNullException(nameof(previous));
			}
			// The gap is counted in fractional days from the last reading, and gaps shorter than a
			// day are raised to one day.
			var days = (date - previous.Date).TotalDays;
			// No need to attempt to estimate for less than 1 day.
			if (days < 1d)
			{
				days = 1d;
			}
			// The monthly average is turned into a daily rate with 30.25 days per month. For
			// example, an average of 3025 gives 100 per day, so a 10-day gap estimates 1000.
			double averagedaily = meter.Average / 30.25;
			double estimate = days * averagedaily;
			// If a variance (+-) is specified then increase variance
			if (variance > 0)
			{
				var variancemax = days * averagedaily * (1 + variance);
				if (days < 31)
				{
					variancemax += meter.Average * (30.25 - days) / 30.25;
				}
				// The ?? operator binds looser than +, so this reads as previous.Actual ?? (0 +
				// variancemax).
				estimate = previous.Actual ?? 0 + variancemax;
			}

			
			// Convert.ToInt32 rounds the estimate half to even before it is added to the previous
			// reading.
			return GenerateReading(meter, previous, Convert.ToInt32(estimate));
		}

		/// <summary>
		/// Generates the reading.
		/// </summary>
		/// <param name="meter">The meter to generate the reading for</param>
		/// <param name="previous">The previous known reading</param>
		/// <param name="increment">The amount to increase both the actual and display readings by.</param>
		/// <returns>MeterReading.</returns>
		private MeterReading GenerateReading(Meter meter, MeterReading previous, int increment)
		{
			var reading = new MeterReading();
			// A null previous Actual makes the generated Actual null, and the caller then falls
			// back to Display.
			reading.Actual = increment + previous.Actual;
			// After a reset, the estimate is counted from the reset value rather than from the old
			// display value.
			reading.Display = increment + (previous.WasReset ? previous.ResetValue : previous.Display);

			if (meter.MeterDigits > 0)
			{
				// The display wraps at 10^MeterDigits. With 5 digits, a display of 100400 becomes
				// 400 and is marked as a rollover. Only one wrap is taken off.
				double power10 = Math.Pow(10, meter.MeterDigits);
				// A null Display makes this comparison false, so there is no rollover.
				if (power10 <= reading.Display)
				{
					reading.Display -= Convert.ToInt32(power10);
					reading.IsRollOver = true;
				}
			}
			return reading;
		}

		/// <summary>
		/// Gets the meter for the machine with the specified metertypeid.
		/// </summary>
		/// <param name="metertypeid">The metertypeid.</param>
		/// <returns></returns>
		private Meter GetMeterForType(int? metertypeid = null)
		{
			var query = new SQLString();
			query.Append(@"
SELECT m.MeterId,
    m.MeterTypeId,
    m.MeterDigits,
    m.AvgMonthlyVolume3Mo,
    m.AvgMonthlyVolume6Mo,
    m.AvgMonthlyVolume12Mo,
    m.AvgMonthlyVolumeInstall,
    m.SequentialMeter
FROM MTMeters m
WHERE m.EquipmentId = [@EquipmentId]
    AND (m.MeterTypeId = [@MeterTypeID]
        OR (m.IsDefault = 1 AND [@MeterTypeID] IS NULL))");
			query.addInt("@EquipmentId", _equipmentid);
			// When no type is given, 0 goes to addZNInt so the IS NULL branch picks the default
			// meter. This assumes addZNInt sends 0 as NULL.
			query.addZNInt("@MeterTypeID", metertypeid ?? 0);

			Meter meter = null;
			Results results = null;
			try
			{
				// Only the first row is read; if several meters match, the rest are ignored.
				if (Connection.ExecuteSQLStringWithRs(query, out results))
				{
					meter = new Meter();
					meter.MeterId = results.FieldValueInt("MeterId");
					meter.MeterTypeId = results.FieldValueInt("MeterTypeId");
					meter.MeterDigits = results.FieldValueInt("MeterDigits");
					meter.AvgMonthlyVolume3Mo = results.FieldValueDouble("AvgMonthlyVolume3Mo");
					meter.AvgMonthlyVolume6Mo = results.FieldValueDouble("AvgMonthlyVolume6Mo");
					meter.AvgMonthlyVolume12Mo = results.FieldValueDouble("AvgMonthlyVolume12Mo");
					meter.AvgMonthlyVolumeInstall = results.FieldValueDouble("AvgMonthlyVolumeInstall");
					meter.SequentialMeter = results.FieldValueBool("SequentialMeter");
				}
			}
			finally
			{
				// The results are closed in finally, so they are released even when a field read
				// throws.
				Connection.CloseResults(results);
			}
			return meter;
		}

		/// <summary>
		/// Gets the previous reading.
		/// </summary>
		/// <param name="date">The date.</param>
		/// <param name="meter">The meter.</param>
		/// <returns></returns>
		private MeterReading GetPreviousReading(DateTime date, Meter meter, int? ignoredmeterreadingid = null)
		{
			if (meter == null)
			{
				throw new ArgumentNullException(nameof(meter));
			}
			var query = new SQLString();
			query.Append(@"
SELECT TOP 1
	mr.MeterReadingID,
	mrg.ReadingDate,
	mr.MeterId,
	mr.Display,
	mr.Actual,
	mr.IsEstimate,
    mr.IsRollOver,
    mr.WasReset,
    mr.ResetValue
FROM MTMeterReadings mr
	INNER JOIN MTMeterReadingGroups mrg ON mr.MeterReadingGroupID = mrg.MeterReadingGroupID
WHERE mrg.EquipmentID = [@EquipmentID]
	AND mr.MeterID = [@MeterID]
	AND mrg.ReadingDate <= [@Date]
    AND mr.MeterReadingID <> [@IgnoredMeterReadingID]
    AND mr.IsOverEstimate = 0
    AND mr.OverriddenByID IS NULL
	AND mr.IsValid = 1
ORDER BY
	mrg.ReadingDate DESC,
	mr.Actual DESC,
	mr.MeterReadingId DESC");
			query.addInt("@EquipmentID", _equipmentid);
			query.addInt("@MeterID", meter.MeterId);
			query.addDate("@Date", date);
			// The value 0 stands for no excluded reading, on the basis that no reading has ID 0.
			query.addInt("@IgnoredMeterReadingID", ignoredmeterreadingid ?? 0);

			MeterReading reading = null;
			Results results = null;
			try
			{
				if (Connection.ExecuteSQLStringWithRs(query, out results))
				{
					reading = new MeterReading();
					reading.MeterReadingId = results.FieldValueInt("MeterReadingID");
					reading.Date = results.FieldValueDateTime("ReadingDate");
					reading.MeterId = results.FieldValueInt("MeterID");
					reading.Display = results.FieldValueIsNull("Display") ? null : (int?)Convert.ToInt32(results.FieldValueDouble("Display"));
					reading.Actual = results.FieldValueIsNull("Actual") ? null : (int?)Convert.ToInt32(results.FieldValueDouble("Actual"));
					reading.IsEstimate = results.FieldValueBool("IsEstimate");
					reading.IsRollOver = results.FieldValueBool("IsRollOver");
					reading.WasReset = results.FieldValueBool("WasReset");
					reading.ResetValue = results.FieldValueIsNull("ResetValue") ? null : (int?)Convert.ToInt32(results.FieldValueDouble("ResetValue"));
				}
			}
			finally
			{
				Connection.CloseResults(results);
			}
			return reading;
		}

		/// <summary>
		/// A data type to store meter information
		/// </summary>
		private class Meter
		{
			public int MeterId { get; set; }
			public int MeterTypeId { get; set; }
			public int MeterDigits { get; set; }
			public double AvgMonthlyVolume3Mo { get; set; }
			public double AvgMonthlyVolume6Mo { get; set; }
			public double AvgMonthlyVolume12Mo { get; set; }
			public double AvgMonthlyVolumeInstall { get; set; }
			public bool SequentialMeter { get; set; }
			public double Average
			{
				get
				{
					// The averages are tried in order: 3-month, then 6-month, then install. The
					// 12-month value is never used here. If all of them are 0, the estimated usage
					// is 0.
					if (AvgMonthlyVolume3Mo > 0)
					{
						return AvgMonthlyVolume3Mo;
					}
					else if (AvgMonthlyVolume6Mo > 0)
					{
						return AvgMonthlyVolume6Mo;
					}
					return AvgMonthlyVolumeInstall;
				}
			}
		}

		/// <summary>
		/// A data type to store meter information at a particular point in time.
		/// </summary>
		private class MeterReading
		{
			public int MeterReadingId { get; set; }
			public DateTime Date { get; set; }
			public int MeterId { get; set; }
			// the number that is displayed on the machine.
			public int? Display { get; set; }
			// the "actual" reading which is a sum of the number of rollovers and the display value.
			public int? Actual { get; set; }
			public bool IsEstimate { get; set; }
			public bool IsRollOver { get; set; }
			public bool WasReset { get; set; }
			public int? ResetValue { get; set; }
		}
	}
}
