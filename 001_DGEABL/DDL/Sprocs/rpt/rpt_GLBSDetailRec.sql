-- rpt_GLBSDetailRec is not used by this code.
GO
