CREATE PROCEDURE GL_PostJournal
	@vs_UserID varchar(8),
	@vd_Date datetime,
	@vi_DatePeriod int,
	@vi_Period int,
	@vs_Module varchar(5),
	@vs_Source varchar(15),
	@vs_Reference varchar(15),
	@vs_Description varchar(255),
	@vb_Reversing bit = 0,
	@ri_JournalID int OUTPUT,
	@vi_ReversingID int = NULL,
	@vb_CloseYear bit = 0,
	@vi_TransTypeID int = NULL,
	@vb_ReduceIntercompanyBalances bit = 0
AS
BEGIN
	INSERT INTO GLJournal (Module, Source, Reference, Description, Date, DatePeriod, Period, Reversing, ReversingID, CloseYear, Void, TransactionTypeID, ReduceIntercompanyBalances, CreatorID, UpdatorID)
	VALUES (@vs_Module, @vs_Source, @vs_Reference, @vs_Description, @vd_Date, @vi_DatePeriod, @vi_Period, ISNULL(@vb_Reversing, 0), @vi_ReversingID, ISNULL(@vb_CloseYear, 0), 0, @vi_TransTypeID, ISNULL(@vb_ReduceIntercompanyBalances, 0), @vs_UserID, @vs_UserID);
	SET @ri_JournalID = SCOPE_IDENTITY();
END;
GO
