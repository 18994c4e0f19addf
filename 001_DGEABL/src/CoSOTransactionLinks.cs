/*
 * Holds an ordered list of transaction links with index access, plus a separate ShipTos collection
 * that is created empty with each instance.
 */
namespace DG.EA.BL
{
    using System;
    using System.Runtime.InteropServices;
    using DG.Utils;
    using DG.DB;

    [ProgId("CoSOTransactionLinks_NET.CoSOTransactionLinks")]
    public class CoSOTransactionLinks
    {
        private const string ME_NAME = "CoSOTransactionLinks";
        private CoCollection<CoSOTransactionLink> _col = new CoCollection<CoSOTransactionLink>();
        public CoSOFulfillShipTos ShipTos { get; set; } = new CoSOFulfillShipTos();

        public int Count
        {
            get { return _col.Count; }
        }

        public CoSOTransactionLink this[int i]
        {
            get { return _col[i]; }
        }

        /// <summary>
        /// Returns the count after adding, which is the new link's one-based position.
        /// </summary>
        public int Add(ref CoSOTransactionLink Detail)
        {
            _col.Add(Detail);

            return _col.Count;
        }

        /// <summary>
        /// Converts vIndex with Convert.ToInt32, so a boxed number or a numeric string is accepted,
        /// and null becomes index 0.
        /// </summary>
        public void Remove(object vIndex)
        {
            _col.Remove(Convert.ToInt32(vIndex));
        }
    }
}
