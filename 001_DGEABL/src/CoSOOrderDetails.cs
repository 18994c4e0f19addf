using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using DG.DB;
using DG.DB.Utils;  
using DG.Utils;
using DG.EA.DataLayer.BusinessObjects;
using DG.Environment;


namespace DG.EA.BL
{
	/// <summary>
    /// A collection of SOOrderDetail objects
    /// </summary>
	[ProgId( "CoSOOrderDetails_NET.CoSOOrderDetails" )]
	public class CoSOOrderDetails : IBaseDetails, ICoCollection<CoSOOrderDetail>
	{
        private const string ME_NAME = "CoSOOrderDetails";
        private int _nMode = 0;
        private CoCollectionTree<CoSOOrderDetail> _colSOOrderDetails = new CoCollectionTree<CoSOOrderDetail>();

        public void SetSortOrder()
        {
            CoCollectionTreeNode<CoSOOrderDetail> oTree = null; 

            _colSOOrderDetails.SetRelationalSortOrder(ref oTree);
        }

        /// <summary>
        /// Load the records into the collection
        /// </summary>
        /// <param name="strQuery">The query to load from</param>
        public void Load(string strQuery)
        {
            Results    rs = null;
            CoSOOrderDetail objSOOrderDetail = null;           

            // Discards any previously loaded lines, so a Load with an empty query leaves the
            // collection empty rather than keeping old lines.
            _colSOOrderDetails = null;
            _colSOOrderDetails = new CoCollectionTree<CoSOOrderDetail>();

            if( strQuery.Length > 0 )
            {
                if( Connection.GetResults( strQuery,out rs ) )
                {
                    while( rs.HasMoreRecords() )
                    {
                        // Every row is first added under the root (parent 0); real parents are
                        // linked only after all rows are read, so a child may come before its
                        // parent in the result set.
                        objSOOrderDetail = new CoSOOrderDetail();
                        objSOOrderDetail.InitData( this, rs, _nMode );
                        _colSOOrderDetails.Add( objSOOrderDetail, 0 );
                        objSOOrderDetail = null;
                        rs.MoveNext();
                    }
                    Connection.CloseResults( rs );
                }

                //Assign Parents
                for( int i = 0; i < _colSOOrderDetails.Count;i++ )
                {
                    if( _colSOOrderDetails[i].ParentID > 0 )
                    {
                        _colSOOrderDetails.AssignParentByIndex( i, _colSOOrderDetails[i].ParentID );
                    }
                }

                //Assign Kit Components To a Kit
                for( int i = 0; i < _colSOOrderDetails.Count;i++ )
                {
                    if( _colSOOrderDetails[i].IsItemAKit )
                    {
                        // This is a full scan for each kit, so the cost grows with kits times
                        // lines.
                        for( int J = 0; J < _colSOOrderDetails.Count; J++ )
                        {
                           if( _colSOOrderDetails[J].ParentKitID == _colSOOrderDetails[i].DetailID)
                            {
                                _colSOOrderDetails[ J ].KitParent = _colSOOrderDetails[ i ];
                                _colSOOrderDetails[i].KitComponents.Add( _colSOOrderDetails[ J ]);
                            }
                        }
                    }
                }

                // Children are reordered by SortOrder only after every parent link is in place,
                // because assigning parents can append children in load order.
                FixChildrenSortOrder();
            }

        }

        /// <summary>
        /// This will sort the children nodes when reloading the detail
        /// </summary>
        internal void FixChildrenSortOrder()
        {
            CoCollectionTreeNode<CoSOOrderDetail> oNode = null;


            //Is The Root Sorted Properly
            InsertSortChilren( _colSOOrderDetails.Root );

            for( int i = 0; i < _colSOOrderDetails.Count;i++)
            {
                oNode = _colSOOrderDetails.get_Node( i );
                if( oNode.oChildren.Count > 0 )
                    InsertSortChilren( oNode );
            }
        }

        /// <summary>
        /// Checks the nodes children of a node and makes sure they are in sort order
        /// </summary>
        /// <param name="oParent">The parent who's children we'd like to ensure sorted</param>
        private void InsertSortChilren( CoCollectionTreeNode<CoSOOrderDetail> oParent )
        {
            bool    isSorted = false;
            int     lastOrderVal = 0;
            CoCollectionTreeNodes<CoSOOrderDetail> newNodes = null;
            int     orderVal = 0;
            int     insertPoint = 0;
            bool    toInsert = false;
            

            //Check whether any child is out of order
            for( int i = 0; i < oParent.oChildren.Count;i++)
            {
                // lastOrderVal starts at 0, so a first child with a negative SortOrder also
                // triggers the sort.
                if( oParent.oChildren[i].oData.SortOrder < lastOrderVal  )
                {
                    isSorted = true;
                    break;
                }

                lastOrderVal = oParent.oChildren[i].oData.SortOrder;
            }



            //Return if the array is ok
            if( !isSorted ) 
                return;


            //Create the temporary array of node values
            newNodes = new CoCollectionTreeNodes<CoSOOrderDetail>();    

            for( int i = 0; i < oParent.oChildren.Count;i++)
            {
                orderVal = oParent.oChildren[i].oData.SortOrder;
                insertPoint = 0;
                toInsert = false;

                for( int J = 0; J < newNodes.Count;J++ )
                {
                    if( newNodes[J].oData.SortOrder > orderVal )
                    {
                        insertPoint = J;
                        toInsert = true;
                        break;
                    }
                }

                if( toInsert )
                    newNodes.Insert( oParent.oChildren[i], insertPoint );
                else
                    newNodes.Add( oParent.oChildren[i] );

            }

            // Replaces the children list as a whole; the child nodes themselves are the same
            // objects, only their order changes.
            oParent.oChildren = newNodes;
            newNodes = null;



        }
        
		
        /// <summary>
        /// Set the mode of the detail object
        /// </summary>
        public int SetMode
        {
            set
            {
                _nMode = value;
            }
        }

		/// <summary>
        /// Read-only count property
        /// </summary>
        public int Count
        {
            get
            {
                return _colSOOrderDetails.Count;
            }
        }

        /// <summary>
        /// Create a new idex 0 detail and initatialize it
        /// </summary>
        /// <returns></returns>
        public CoSOOrderDetail Create()
        {
            CoSOOrderDetail oDetail = null;

            oDetail = new CoSOOrderDetail();
            oDetail.InitNew( this );

            return oDetail;
        }
        
        /// <summary>
        /// Indexer property
        /// </summary>
        public CoSOOrderDetail this[int i]
        {
            get
            {
                return _colSOOrderDetails[i];
            }
        }

        CoItemDetailBase IBaseDetails.this[int i]
        {
            get
            {
                return this[i];
            }
        }

        /// <summary>
        /// gets teh parent of the detail that is requseted
        /// </summary>
        /// <param name="lIndex"></param>
        /// <returns></returns>
        public CoSOOrderDetail Parent( int lIndex )
        {
            // Index 0 and negative indexes return null without touching the tree, so index 0 is
            // treated as having no parent.
            if( lIndex < 1 )
                return null;

            return _colSOOrderDetails.get_Node( lIndex ).oParent.oData;
        }

        /// <summary>
        /// Count the total of the children till the line spec (lIndex)
        /// </summary>
        /// <param name="lIndex"></param>
        /// <returns></returns>
        public int ChildCount( int lIndex )
        {
            return _colSOOrderDetails.get_Node( lIndex ).oChildren.Count;
        }

        /// <summary>
        /// Return a reference to the child detail
        /// </summary>
        /// <param name="lIndex"></param>
        /// <param name="lChildIndex"></param>
        /// <returns></returns>
        public CoSOOrderDetail Child( int lIndex, int lChildIndex )
        {
            return _colSOOrderDetails.get_Node(lIndex ).oChildren[lChildIndex ].oData;
        }

        /// <summary>
        /// Returns the line number of the child
        /// </summary>
        /// <param name="lIndex"></param>
        /// <param name="lChildIndex"></param>
        /// <returns></returns>
        public int ChildIndex( int lIndex, int lChildIndex )
        {
            return _colSOOrderDetails.get_Node( lIndex ).oChildren[ lChildIndex ].Index;
        }

        /// <summary>
        /// Sets the details and children as hidden
        /// </summary>
        /// <param name="lIndex"></param>
        public void SetChildrenHidden( int lIndex , bool bHide)
        {
            if( bHide == false )
                return;

            CoCollectionTreeNode<CoSOOrderDetail> node = null;

            // The recursion stops at index 0, so the root's children are never reached through
            // this method.
            if( lIndex > 0 )
            {
                node = _colSOOrderDetails.get_Node( lIndex );
                for( int i = 0; i < node.oChildren.Count;i ++ )
                {
                    node.oChildren[i].oData.Hidden = bHide;
                    SetChildrenHidden( node.oChildren[i].Index, bHide );
                }
            }
        }

        /// <summary>
        /// Marks every descendant of the line to roll its price up. Passing false does nothing, so
        /// roll-up is never cleared here.
        /// </summary>
        public void SetChildrenRollup( int lIndex, bool bRollUpPrice )
        {
            if( bRollUpPrice == false ) return;

            CoCollectionTreeNode<CoSOOrderDetail> node = null;

            if( lIndex >= 0 )
            {
                node = _colSOOrderDetails.get_Node( lIndex );
                for( int i = 0; i < node.oChildren.Count;i ++ )
                {
                    node.oChildren[i].oData.RollUpPrice = bRollUpPrice;
                    SetChildrenRollup( node.oChildren[i].Index, bRollUpPrice );
                }
            }
        }
        /// <summary>
        /// Assign a new parent to a child node
        /// </summary>
        /// <param name="lIndex"></param>
        /// <param name="lParentID"></param>
        public void AssignParent( int lIndex, int lParentID )
        {
            _colSOOrderDetails.AssignParentByIndex( lIndex, lParentID );
        }

        /// <summary>
        /// Reunites children with their previously removed parents
        /// </summary>
        public void ReuniteChildrenWithParents()
        {
            _colSOOrderDetails.ReuniteChildrenWithParents();
        }

        /// <summary>
        /// Removes a node from the tree, and replaces any parent child relationships with a null value
        /// </summary>
        /// <param name="lIndex"></param>
        public void YankNode( int lIndex )
        {
            _colSOOrderDetails.YankNode( lIndex );
        }

        /// <summary>
        /// Adds a new object to the collection
        /// </summary>
        /// <param name="obj">The object to add</param>
        public int Add( CoSOOrderDetail obj )
        {		
            // The line is attached under its ParentID at add time, unlike Load, which adds
            // everything under the root first.
            _colSOOrderDetails.Add( obj, obj.ParentID );
            // Returns the count after the add, not the index of the new line.
            return _colSOOrderDetails.Count;
        }

        /// <summary>
        /// Adds a new object to the collection with a key
        /// </summary>
        /// <param name="obj">The object to add</param>
        /// <param name="key">The key with which to add the object</param>
        public int Add( CoSOOrderDetail obj, string key )
        {		
            throw new NotImplementedException( "Add with key not implemented." );
        }

        /// <summary>
        /// Remove an element from the collection by index
        /// </summary>
        /// <param name="index">The index of the element to remove</param>
        public void Remove( int index )
        {
            _colSOOrderDetails.Remove( index );
        }
        
        
        /// <summary>
        /// This will return the index of an order detail, if it exists in this collection
        /// </summary>
        /// <param name="detail"></param>
        /// <returns></returns>
        public int GetIndex( CoSOOrderDetail detail )
        {
           // Compares by reference, so only this exact instance matches, not an equal copy. The
           // first match wins.
           int nReturn = Consts.INDEX_INVALID;
            
           for( int i = 0; i < _colSOOrderDetails.Count;i ++)
            {
                if( (CoSOOrderDetail) this[ i ] == detail )
                {
                    nReturn = i;
                    break;
                }
            }
            
            return nReturn;
        }

        /// <summary>
        /// Change a key from an old key to a new key
        /// </summary>
        /// <param name="sOldKey">The key to change</param>
        /// <param name="sNewKey">The new object's key</param>
        public void ChangeKey( string sOldKey, string sNewKey )
        {		
            throw new NotImplementedException( "Change key not implemented." );
        }		

        /// <summary>
        /// Manually release resources
        /// </summary>
        public void Dispose()
        {
            // After this the collection field is null, so any later call other than Dispose will
            // fail. The finalizer calls this too, which disposes the lines a second time if
            // Dispose was already called.
            if( _colSOOrderDetails != null )
            {
                for( int i = 0;i < _colSOOrderDetails.Count;i++ )
                {
                    _colSOOrderDetails[i ].Dispose();
                }
                _colSOOrderDetails = null;
            }
        }		

        /// <summary>
        /// Remove all objects from the collection
        /// </summary>
        public void Clear()
        {
            _colSOOrderDetails.Clear();
        }
		
        /// <summary>
        /// Destructor
        /// </summary>
        ~CoSOOrderDetails()
        {
            //Release resources
            Dispose();
        }	

        /// <summary>
        /// Move a line specification and it's children to a new level
        /// </summary>
        /// <param name="NewLineNumber"></param>
        /// <param name="iIndex"></param>
        public void MoveDetail( int NewLineNumber ,int iIndex )
        {
            // loop variables
            int nTakePointIndex = Consts.INDEX_INVALID;
            int nInsertPointIndex = Consts.INDEX_INVALID;

            //Get the current line
            CoCollectionTreeNode<CoSOOrderDetail> oCurrentNode = _colSOOrderDetails.get_Node( iIndex );

            //Get the parent of the existing node
            CoCollectionTreeNode<CoSOOrderDetail> oParent = oCurrentNode.oParent;

            //Loop through the children to find the take/insert points
            for( int i = 0; i < oParent.oChildren.Count;i ++)
            {
                if( this.GetHighLevelLineNumber( oParent.oChildren[ i ].oData.LineNumber ) == NewLineNumber ) 
                    nInsertPointIndex = i;

                if( oCurrentNode == oParent.oChildren[ i ] )
                    nTakePointIndex = i;

                if( nInsertPointIndex != Consts.INDEX_INVALID && nTakePointIndex != Consts.INDEX_INVALID) 
                    break;
            }

            // No sibling has that number, so the line goes to the end.
            if( nInsertPointIndex == Consts.INDEX_INVALID ) 
                nInsertPointIndex = oParent.oChildren.Count ;

            //Move the order by manipulating the tree
            oParent.oChildren.Remove ( nTakePointIndex );
            oParent.oChildren.Insert( oCurrentNode, nInsertPointIndex );
        }

        /// <summary>
        /// return the highest level line number
        /// </summary>
        /// <param name="LineNumber"></param>
        /// <returns></returns>
        private int GetHighLevelLineNumber( string LineNumber )
        {
            try 
            {
                if( LineNumber.Length == 0 )
                     return 0;

                int indx = LineNumber.LastIndexOf(".");

                if( indx == -1 )
                    return int.Parse( LineNumber );
                else
                    return int.Parse( LineNumber.Substring ( indx + 1 ));
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Used to repair the line numberings in the tree
        /// </summary>
        /// <param name="root"></param>
        /// <param name="ParentNumber"></param>
        public void AssignLineNumbers( CoCollectionTreeNode<CoSOOrderDetail> root, string ParentNumber )
        {
            if( root == null ) 
                root = _colSOOrderDetails.Root;

            string THISNUMBER = "";
            for( int i = 0; i < root.oChildren.Count; i++ )
            {
                if( ParentNumber == "" ) 
                    THISNUMBER = (i + 1).ToString();
                else
                    THISNUMBER =  ParentNumber + "." + (i + 1).ToString();
                
                // Writes only when the number changes, so unchanged lines are not touched.
                if( root.oChildren[ i ].oData.LineNumber != THISNUMBER )
                    root.oChildren[ i ].oData.LineNumber = THISNUMBER;

                AssignLineNumbers( root.oChildren[ i ], THISNUMBER );
            }
        }

        /// <summary>
        /// Property used to find the next higest level line number in the tree
        /// Can be used to dictate where the insert point on a MoveDetail should be
        /// </summary>
        public string NextLineNumber
        {
            get
            {
                // The next top-level number is the root child count plus 1. This assumes top-level
                // lines are numbered 1 to N with no gaps.
                return ( _colSOOrderDetails.Root.oChildren.Count + 1 ).ToString();
            }
        }

        public int NextLineNumberInt
        {
            get
            {
                return  _colSOOrderDetails.Root.oChildren.Count + 1;
            }
        }

        /// <summary>
        /// This will recalculate the prices based on the nested hierarchies
        /// </summary>
        /// <param name="root"></param>
        public void CalcDisplayPrices( CoCollectionTreeNode<CoSOOrderDetail> root )
        {
            if( root == null ) 
                root = _colSOOrderDetails.Root;

            //Only do for nodes, not for the root node
            if( root.oData != null )
            {
                //Reset the ChildrenHaveRollupPricing flag so we can know to roll up the values
                //back to this node
                root.oData.ChildrenHaveRollupPricing = false;

                //Is the current selected detail actually a kit
                if( root.oData.IsItemAKit )
                {
                    // Kits use DisplayPrice, which has already been set, and not Price. Example:
                    // 20.00 with a 0.10 discount on a quantity of 3 with 1 canceled gives 36.00.
                    root.oData.DisplayAmount = Numeric.RoundCurrency( (currency)( root.oData.Bill ?
                        (double)root.oData.DisplayPrice * ( 1 - root.oData.Discount ) * ( root.oData.Quantity - root.oData.Canceled ) : 0 ) );
                    root.oData.DisplayDiscount = root.oData.Discount;
                }
                else
                {
                    if( root.oData.IsItemAKitComponent)
                    {
                        //Do not display the amounts for this item
                        //They will be rolled up into the kit
                        root.oData.DisplayPrice = (currency)0;
                        // Returns before any children of the component are visited, so those
                        // children are not recalculated.
                        root.oData.DisplayAmount = (currency)0;
                        root.oData.DisplayDiscount = 0;
                        return;
                    }

                    //Set the root to the truth about its settings
                    //if it has children, we should calculate whether the children
                    //will rollup to this parent node
                    root.oData.DisplayPrice = root.oData.Bill ? root.oData.Price : (currency)0;
                    root.oData.DisplayDiscount = root.oData.Discount;
                    // Quantity minus Canceled is the billable quantity. Lines with Bill false
                    // display 0.
                    root.oData.DisplayAmount = Numeric.RoundCurrency( (currency)( root.oData.Bill ?
                         ( root.oData.Quantity - root.oData.Canceled ) * (double)root.oData.Price * ( 1 - root.oData.Discount ) : 0 ) );
                    root.oData.DisplayAmountUnDiscounted = Numeric.RoundCurrency( (currency)( root.oData.Bill ?
                        ( root.oData.Quantity - root.oData.Canceled ) * (double)root.oData.Price : 0 ) );

                }
            }

            for( int i = 0; i < root.oChildren.Count; i++ )
            {
                CoSOOrderDetail cur = (CoSOOrderDetail)root.oChildren[ i ].oData ;

                //When processing the root...just keep going down the tree
                if( root.oData == null  )
                {
                    CalcDisplayPrices( root.oChildren[ i ] );
                    continue;
                }

                //Otherwise....process nodes
                //Process Current Node Children
                CalcDisplayPrices( root.oChildren[ i ] );

                //Verify if we even have rollup pricing
                if( root.oChildren[ i ].oData.RollUpPrice )
                {
                    //Roll up stuff.......
                    root.oData.DisplayPrice += Numeric.RoundCurrency( cur.Bill ? cur.DisplayPrice : (currency)0 );
                    // Each child amount is rounded before it is summed, so the parent total is a
                    // sum of rounded values.
                    root.oData.DisplayAmount += Numeric.RoundCurrency( cur.Bill ? cur.DisplayAmount : (currency)0 );
                    root.oData.DisplayAmountUnDiscounted += Numeric.RoundCurrency( (currency)(double)( cur.Bill ? cur.DisplayAmountUnDiscounted : (currency)0 ));

                    root.oData.ChildrenHaveRollupPricing = true;

                    //Now clear out the childrens values
                    cur.DisplayPrice = (currency)0;
                    // The child's DisplayAmountUnDiscounted is not cleared, unlike its price,
                    // amount and discount.
                    cur.DisplayAmount = (currency)0;
                    cur.DisplayDiscount = 0;
                }
            }

            //Need to recalculate the results (and perhaps the discount) 
            //just in the case the simple rollup values are not perfect for displayAmount != displayPrice * displayQuantity

           if( root.oData != null &&   root.oChildren.Count > 0 && 
               !root.oData.IsItemAKit     &&  
               root.oData.DisplayAmountUnDiscounted != (currency)0 &&
               root.oData.ChildrenHaveRollupPricing )
            {
                // Only for nodes that do not roll up, or that sit directly under the root
                if( !root.oData.RollUpPrice || root.oParent == _colSOOrderDetails.Root )
                {
                    //Verify we wont be dividing by zero....somehow the quantity canceled can exeed the qty
                    if( ( root.oData.Quantity - root.oData.Canceled) != 0 )
                    {
                        // Derives a unit price from the rolled-up total. Example: 99.77 over 3
                        // units gives 33.2567. The checks below keep 2 or 3 decimals only if that
                        // price times the quantity still gives the same total.
                        root.oData.DisplayPrice = (currency) Math.Round( (double)root.oData.DisplayAmountUnDiscounted / ( root.oData.Quantity - root.oData.Canceled), 4);
                        //Check for the extended Decimal round problem.....sometimes 33.2556 will round to 33.25
                        //must bump it up in this case
                        if( Numeric.RoundCurrency( 
                                (currency) ((double)Numeric.RoundCurrency(root.oData.DisplayPrice) * ( root.oData.Quantity - root.oData.Canceled)) ) == root.oData.DisplayAmountUnDiscounted  )
                            root.oData.DisplayPrice = Numeric.RoundCurrency(root.oData.DisplayPrice );
                        else
                            if( Numeric.RoundCurrency( (currency) (Math.Round( (double) root.oData.DisplayPrice , 3) *  ( root.oData.Quantity - root.oData.Canceled)) ) == root.oData.DisplayAmountUnDiscounted )
                            root.oData.DisplayPrice = (currency) Math.Round( (double)root.oData.DisplayPrice , 3);
    

                        //Once done calcing the display price , verify the discount
                        if( root.oData.DisplayAmountUnDiscounted != root.oData.DisplayAmount )
                        {

                         // The discount is back-derived as (gross − net) / gross. Example: gross
                         // 100.00 and net 90.00 give 0.1. It is then shortened to 2 or 3 decimals
                         // only when the rounded amount stays the same.
                         root.oData.DisplayDiscount = Math.Round( ((double) ( (currency) ( (double)root.oData.DisplayPrice * ( root.oData.Quantity - root.oData.Canceled) ) - root.oData.DisplayAmount ) /
                             ( (double) root.oData.DisplayPrice * ( root.oData.Quantity - root.oData.Canceled) )   ) , 4);

                        //Bump up the price a cent if we have to deal with a discount
                        if(root.oData.DisplayDiscount  != 0 )
                            root.oData.DisplayPrice = Numeric.RoundCurrency(root.oData.DisplayPrice);

                        // The price has just been rounded to currency, so this comparison uses the
                        // rounded price.
                        if(  Numeric.RoundCurrency(    (currency) ( (double)root.oData.DisplayPrice * ( root.oData.Quantity - root.oData.Canceled) * ( 1 - Math.Round( root.oData.DisplayDiscount, 2) )  ) )    
                            == Numeric.RoundCurrency(   (currency) ( (double)root.oData.DisplayPrice * ( root.oData.Quantity - root.oData.Canceled) * ( 1 - root.oData.DisplayDiscount)  ) )
                          )
                            root.oData.DisplayDiscount = Math.Round( root.oData.DisplayDiscount, 2);
                        else
                            if(  Numeric.RoundCurrency(    (currency) ( (double)root.oData.DisplayPrice * ( root.oData.Quantity - root.oData.Canceled) * ( 1 - Math.Round( root.oData.DisplayDiscount, 3) )  ) )    
                                == Numeric.RoundCurrency(   (currency) ( (double)root.oData.DisplayPrice * ( root.oData.Quantity - root.oData.Canceled) * ( 1 - root.oData.DisplayDiscount)  ) )
                            )
                            root.oData.DisplayDiscount = Math.Round( root.oData.DisplayDiscount, 3);
                        }
                    }
                }

            }

        }





	}
}
