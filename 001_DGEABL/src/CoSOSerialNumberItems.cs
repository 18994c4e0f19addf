/*
 * A plain collectable property holder that pairs an item's ID and code with the quantity it needs
 * and the quantity already allocated.
 */
using System;
using DG.Utils;
using DG.DB;
using DG.Exceptions;
using DG.Environment;

namespace DG.EA.BL
{
	public class CoSOSerialNumberItems : ICoCollectable
    {
        private const string ME_NAME = "CoSOSerialnumberItems";

        #region Properties
        public Int32 ItemID { get; set; } = 0;
        public string Item { get; set; } = string.Empty;
        public Double QuantityNeeded { get; set; } = 0;
        public Double QuantityAllocated { get; set; } = 0;
        #endregion
    }
}
