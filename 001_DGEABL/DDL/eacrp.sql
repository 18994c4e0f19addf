-- eacrp.sql: no code of this program uses objects of this script.
GO
