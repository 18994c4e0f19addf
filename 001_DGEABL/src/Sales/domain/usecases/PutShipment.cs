namespace DG.EA.BL.Sales.domain.usecases
{
	using DG.EA.BL.domain.exceptions;
	using DG.EA.BL.domain.usecases;
	using DG.EA.BL.Sales.domain.ports;
	using DG.EA.BL.ports;

	using System;


	/// <summary>
	/// Create or Update a records in Shipment table
	/// </summary>
	internal class PutShipment : CommandUseCase<IShipment>
	{
		private readonly int _IsoMaxLength = 4;

		/// <summary>
		/// Create an object to update 
		/// </summary>
		/// <param name="command">Dependency Injection</param>
		public PutShipment(ICommand<IShipment> command)
			: base(command)
		{ }

		/// <summary>
		/// Apply any rules that must pass before sending data to command
		/// </summary>
		/// <param name="data">data to evaluate (never null)</param>
		/// <returns>evaluated data</returns>
		protected override IShipment ApplyPreConditionRules(IShipment data)
		{
			// Null is rejected first so that every later check can read the members of data
			// without a guard.
			if (data == null)
			{
				throw new ArgumentNullException(nameof(data));
			}
			else if (string.IsNullOrWhiteSpace(data.Code))
			{
				throw new FailedPreConditionException("Code cannot be null or whitespace.");
			}
			else if (string.IsNullOrWhiteSpace(data.IsoCurrencyCode))
			{
				throw new FailedPreConditionException("IsoCurrencyCode cannot be null or whitespace.");
			}
			else if (data.IsoCurrencyCode.Length > _IsoMaxLength)
			{
				throw new FailedPreConditionException(nameof(IShipment.IsoCurrencyCode) + $" is longer than the accepted max length of {_IsoMaxLength}.");
			}
			else if (data.ConversionRate <= 0)
			{
				throw new FailedPreConditionException("Code must be a positive value and non zero.");
			}
			return data;
		}
	}

}
