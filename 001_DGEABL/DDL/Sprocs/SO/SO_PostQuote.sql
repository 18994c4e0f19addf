CREATE PROCEDURE SO_PostQuote @vi_QuoteID int
AS
BEGIN
    -- a saved quote is open until it is turned into an order
    UPDATE SOQuotes SET Active = ISNULL(Active, 1), TurnedIntoOrder = ISNULL(TurnedIntoOrder, 0) WHERE QuoteID = @vi_QuoteID;
END
GO
