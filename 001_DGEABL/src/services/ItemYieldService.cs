namespace DG.EA.BL.services
{
	using DG.DB;
	using DG.DB.Utils;
	using DG.EA.BL.ItemTransactionHistory.Ports;



	/// <summary>
	/// Service that returns how many items are yielded from a sale of a particular item
	/// </summary>
	public class ItemYieldService : IItemYieldService
	{
		/// <summary>
		/// The cached yield information.
		/// <remarks>This information does NOT change while the instance is alive</remarks>
		/// </summary>
		private YieldInformation _YieldInfo;

		private int _ItemId { get; }

		private int _EquipmentId { get; }

		/// <summary>
		/// Gets the yield information.
		/// </summary>
		/// <value>The yield information.</value>
		private YieldInformation YieldInfo
		{
			get
			{
				// The yield is loaded once, on first access, and cached for the life of the
				// instance. A new instance is needed to see changes in the database or the
				// registry.
				if (_YieldInfo == null)
				{
					_YieldInfo = GetYieldInformation();
				}
				return _YieldInfo;
			}
		}

		public int Yield => YieldInfo.Yield;
		/// <summary>
		/// When no meter type is found, this returns null and UsageMeterType returns an empty
		/// string, because both come from the default MeterType.
		/// </summary>
		public int? UsageMeterTypeId => YieldInfo.MeterType.MeterTypeId;

		public string UsageMeterType => YieldInfo.MeterType.MeterTypeCode;

		public double MinimumYieldPercentage => YieldInfo.MinimumYieldPercentage;

		/// <summary>
		/// Initializes a new instance of the <see cref="ItemYieldService"/> class.
		/// </summary>
		/// <param name="itemid">The itemid.</param>
		public ItemYieldService(int itemid, int equipmentid)
		{
			_ItemId = itemid;
			_EquipmentId = equipmentid;

		}

		/// <summary>
		/// Gets the yield information.
		/// </summary>
		/// <returns></returns>
		public YieldInformation GetYieldInformation()
		{
			var yield = GetYield();
			var metertype = GetUsageMeterType();
			// The minimum yield percentage is read from the company registry parameters and not
			// from the item.
			var minimumyieldpercentage = Core.GetRegValueEZDouble(Core.REG_SUBKEY_ENUM.COMPANY_PARAMETERS, "YieldPercentage");
			return new YieldInformation(yield, metertype, minimumyieldpercentage);
		}

		/// <summary>
		/// Gets the yield for the item.
		/// </summary>
		/// <returns>Returns 0 if nothing is configured or the overridden value if an override is defined</returns>
		/// <remarks> The override is stored in ICItemRelatedItems.Yield for the particular equipment that has the item checked out.</remarks>
		private int GetYield()
		{
			if (_ItemId == Basic.IDNull)
			{
				// With no item set, the yield is 0 and no query runs.
				return 0;
			}
			var sql = new SQLString();
			sql.Append(@"
SELECT i.Yield [Yield],
    ri.Yield [YieldOverride]
FROM ICItems i
	LEFT JOIN SCEquipments e ON e.EquipmentID = [@EquipmentId]
	LEFT JOIN ICItemRelatedItems ri ON e.ItemID = ri.ItemID AND i.ItemID = ri.RelatedItemID
WHERE i.ItemID = [@ItemId]");
			sql.addInt("@ItemId", _ItemId);
			sql.addZNInt("@EquipmentId", _EquipmentId);
			var conn = new DbConnection();
			using (var results = conn.ExecuteSQLStringWithRs(sql))
			{
				if (results == null)
				{
					return 0;
				}
				var yield = results.FieldValueInt("Yield");
				var yieldoverride = results.NZFieldValueInt("YieldOverride");
				// An override of 0 or NULL counts as unset, so the item's base yield is used. For
				// example, Yield 5000 and override 0 give 5000; override 7000 gives 7000.
				return yieldoverride != 0 ? yieldoverride : yield;
			}
		}

		/// <summary>
		/// Gets the usage meter type.
		/// </summary>
		/// <returns></returns>
		/// <remarks>The meter type override is on the machine.  If there is no override then this will check the group.</remarks>
		private MeterType GetUsageMeterType()
		{
			if (_ItemId == Basic.IDNull)
			{
				return new MeterType();
			}

			var sql = new SQLString();
			sql.Append(@"
SELECT mt.MeterTypeId,
    mt.MeterType
FROM ICItems i
	LEFT JOIN MTMeters m ON m.EquipmentID = [@EquipmentId] AND m.IsDefault = 1
    INNER JOIN MTMeterTypes mt ON COALESCE(i.UsageLimitMeterTypeId, m.MeterTypeId) = mt.MeterTypeId
WHERE i.ItemId = [@ItemId]");
			sql.addInt("@ItemId", _ItemId);
			sql.addZNInt("@EquipmentId", _EquipmentId);
			var conn = new DbConnection();
			using (var results = conn.ExecuteSQLStringWithRs(sql))
			{
				if (results == null)
				{
					// A missing row gives the default MeterType, with a null ID and an empty code.
					return new MeterType();
				}
				return new MeterType(results.FieldValueInt("MeterTypeId"), results.FieldValueString("MeterType"));
			}
		}

		/// <summary>
		/// Structure that represents a meter type
		/// </summary>
		public struct MeterType
		{
			/// <summary>
			/// The struct's default value, as from new MeterType(), has a null MeterTypeCode,
			/// unlike this constructor's default of "".
			/// </summary>
			public MeterType(int? id = null, string code = "")
			{
				MeterTypeId = id;
				MeterTypeCode = code;
			}

			public int? MeterTypeId { get; }

			public string MeterTypeCode { get; }
		}

		/// <summary>
		/// A data type to store information that describes the yielding characteristics of an item
		/// </summary>
		public class YieldInformation
		{
			public YieldInformation(int yield, MeterType metertype, double minimumyieldpercentage)
			{
				Yield = yield;
				MeterType = metertype;
				MinimumYieldPercentage = minimumyieldpercentage;
			}

			public int Yield { get; }

			public MeterType MeterType { get; }

			public double MinimumYieldPercentage { get; }
		}
	}
}
