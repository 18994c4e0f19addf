-- SO_PostToICMoves is not used by this code.
GO
