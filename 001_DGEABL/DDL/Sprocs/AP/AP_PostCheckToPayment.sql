-- AP_PostCheckToPayment is not used by this code.
GO
