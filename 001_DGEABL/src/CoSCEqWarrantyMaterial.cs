/*
 * Wraps one report material line for the warranty wizard, holding the transaction warranties that
 * could cover it and, in a parallel array, the number of parts credited to each of them. Init must
 * run first: it stores the material, call and owning group and gives the material this entry's
 * destination collection as its WarrantyMaterials. AddTransactionWarranty appends a warranty and
 * grows the array. SetPartUsed then moves quantities between the warranty's consumer and this
 * entry, and SumPartCovered totals them.
 */
using System;
using System.Runtime.InteropServices;

using DG;

namespace DG.EA.BL
{
    [ProgId("CoSCEqWarrantyMaterial_NET.CoSCEqWarrantyMaterial")]
    public class CoSCEqWarrantyMaterial : DG.Utils.ICoCollectable
    {
        private const string ME_NAME = "CoSCEqWarrantyMaterial";
        
        /// <summary>
        /// The report material this entry wraps. Item and ItemDesc read straight through it, so
        /// reading them before Init throws a NullReferenceException.
        /// </summary>
        private CoSCQReportMaterial         _oOrigMaterial = null;
        private CoSCCall                    _oCall = null;
        /// <summary>
        /// Backing field for _oDestMaterials, which creates it on first read.
        /// </summary>
        private CoSCQReportMaterials        _m_oDestMaterials = null;
        private CoSCEqWarrantyMaterialGroup _oParent = null;
        private DG.Utils.CoCollection<CoICTransactionWarranty>   _m_oTransactionWarranty = null;
        /// <summary>
        /// Parts credited to each transaction warranty, with index i pairing with warranty i.
        /// AddTransactionWarranty keeps the array one slot longer than the warranty list, and that
        /// last slot is zero.
        /// </summary>
        private int[]                       _lPartUsed = null;
        private bool                        _lLaborCoverage = false;

        //Public Properties
        //-----------------
        private CoSCQReportMaterials _oDestMaterials
        {
            get
            {
                // Creating the collection on first read means Init always hands the material a
                // non-null collection, even after Dispose has cleared the field.
                if (_m_oDestMaterials == null)
                {
                    _m_oDestMaterials = new CoSCQReportMaterials();
                }
                return _m_oDestMaterials;
            }
            set
            {
                _m_oDestMaterials = value;
            }
        }


        private DG.Utils.CoCollection<CoICTransactionWarranty> _oTransactionWarranty
        {
            get
            {
                if (_m_oTransactionWarranty== null)
                {
                    _m_oTransactionWarranty = new DG.Utils.CoCollection<CoICTransactionWarranty>();
                }
                return _m_oTransactionWarranty;
            }
            set
            {
                _m_oTransactionWarranty = value;
            }
        }

        public int SumPartCovered
        {
            get
            {
                int lTotal = 0;
                // Sums only the first Count entries, so the trailing spare slot is skipped. With
                // no warranties the loop never runs and the still-null array is never touched, so
                // the result is 0.
                for (int lLcX = 0; lLcX < _oTransactionWarranty.Count; ++lLcX)
                {
                    lTotal += _lPartUsed[lLcX];
                }
                return lTotal;

            }
        }

        public bool LaborCoverage
        {
            get { return _lLaborCoverage;  }
        }

        public string Item
        {
            get { return _oOrigMaterial.Item; }
        }

        public string ItemDesc
        {
            get { return _oOrigMaterial.ItemDesc; }
        }

        public CoSCCall SCCall
        {
            get { return _oCall; }
        }

        public CoSCEqWarrantyMaterialGroup Parent
        {
            get { return _oParent; }
        }

        public CoSCQReportMaterial OriginalMaterial
        {
            get { return _oOrigMaterial; }
        }

        public CoSCQReportMaterials DestinationMaterials
        {
            get { return _oDestMaterials; }
        }
            /// <summary>
            /// Returns amount of warranty transaction
            /// </summary>
        public int TransactionWarrantyCount
        {
            get
            {
                return _oTransactionWarranty.Count;
            }
            //Used as READ ONLY
        }

        //Public Functions/Methods
        //------------------------
        public CoICTransactionWarranty get_TransactionWarranty(int lIndex)
        {
            return _oTransactionWarranty[lIndex]; 
        }


        public int PartUsed(int lIndex)
        {
            return _lPartUsed[lIndex];
        }

        /// <summary>
        /// Backs this entry's previous quantity out of the warranty's consumer and then adds the
        /// new one, so the consumer's used total changes by the difference. For example, going from
        /// 2 to 5 raises it by 3. Returns the quantity just stored.
        /// </summary>
        public int SetPartUsed(int lIndex, int lQuantity)
        {
            // adjust used on the warranty
            get_TransactionWarranty(lIndex).WarrantyConsumer.AddUsed(-_lPartUsed[lIndex]);
            get_TransactionWarranty(lIndex).WarrantyConsumer.AddUsed(lQuantity);

            // set the used value on this material.
            _lPartUsed[lIndex] = lQuantity;
            return _lPartUsed[lIndex];
        }

        public void SetDestinationMaterials()
        {
        }

        /// <summary>
        /// Returns the smaller argument, or the first one when both are equal; LesserOf(7, 3) is 3.
        /// </summary>
        private int LesserOf(int lValue, int lValue2)
        {
            if (lValue > lValue2)
                return lValue2;

            return lValue;
        }

        public void Init(CoSCQReportMaterial oMaterial, CoSCCall oCall, CoSCEqWarrantyMaterialGroup oParent)
        {
            // Init must run before the pass-through properties are read. Reading _oDestMaterials
            // here creates the collection if needed, so the material and this entry share one
            // instance.
            _oOrigMaterial = oMaterial;
            oMaterial.WarrantyMaterials = _oDestMaterials;
            _oCall = oCall;
            _oParent = oParent;
        }

        public void AddTransactionWarranty(CoICTransactionWarranty oTransWarranty)
        {
            _oTransactionWarranty.Add(oTransWarranty);


            // The new array is sized Count + 1, and existing values are copied to the same
            // indexes. The new warranty's slot, Count - 1, was the old spare zero slot. For
            // example, the second add grows the length from 2 to 3 and keeps [0] and [1].
            int[] lPartUsedTemp = new int[_oTransactionWarranty.Count + 1];

            if (_lPartUsed != null)
            {
                Array.Copy(_lPartUsed, lPartUsedTemp, Math.Min(_lPartUsed.Length, lPartUsedTemp.Length));
            }
            _lPartUsed = lPartUsedTemp;
            // Index Count is the spare slot past the last warranty; a freshly allocated int array
            // already holds zero there.
            _lPartUsed[_oTransactionWarranty.Count] = 0;
        }

        public CoSCEqWarrantyMaterial()
        {
        }
        ~CoSCEqWarrantyMaterial()
        {
        }

        public void InitializeValues()
        {
        }

        /// <summary>
        /// Drops the material, call, destination and parent references. A later read of
        /// DestinationMaterials creates a fresh empty collection.
        /// </summary>
        public void Dispose()
        {
            _oOrigMaterial  = null;
            _oCall          = null;
            _oDestMaterials = null;
            _oParent        = null;
        }

    }
}
