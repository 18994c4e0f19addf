-- The cash book procedures used by this code are in the Sprocs/CB folder.
GO
