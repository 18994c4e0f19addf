-- Web_SORelatedItemsForItem is not used by this code.
GO
