-- rpt_GLGetFilteredGLDetails is not used by this code.
GO
