-- SC_GetCallsForDispatchConsole is not used by this code.
GO
