INSERT INTO CoSystemCodes (CodeID, CodeType, CodeName, CodeDescription) VALUES (101, 'ICPRICINGMETHODSYSCODES', 'A', 'Amount');
INSERT INTO CoSystemCodes (CodeID, CodeType, CodeName, CodeDescription) VALUES (102, 'ICPRICINGMETHODSYSCODES', 'M', 'Markup on cost');
INSERT INTO CoSystemCodes (CodeID, CodeType, CodeName, CodeDescription) VALUES (103, 'ICPRICINGMETHODSYSCODES', 'D', 'Discount from base level');
GO
