/*
 * Works with custom distribution codes whose last part follows a '/'. GetNextSequenceNumber finds
 * the most recently added code that shares a prefix and returns its trailing number plus one.
 * ReplaceDistributionCode rewrites an embedded contract number in two tables. Both methods catch
 * every exception and return a default result instead.
 */
using System;
using DG.DB;
using DG.Environment;
using DG.EA.BL.ports;
using DG.Utils;
using System.Linq;

namespace DG.EA.BL.DataStore
{
    internal class SCDistributionCodeStore : ISCDistributionCodeStore
    {
        public int GetNextSequenceNumber(Consts.enumCustomDistributionType eForType,
            string codeBeginsWith, string separator)
        {
            SQLString Sql = new SQLString();
            string strMaxCode = string.Empty;
            // This is the result when no code is found or anything throws. CompanyWide lowers it
            // to 0.
            int sequenceNumber = 1;
            Results results = null;

            try
            {
                switch (eForType)
                {
                    case Consts.enumCustomDistributionType.CompanyWide:
                        sequenceNumber = 0;
                        break;

                    case Consts.enumCustomDistributionType.Contract:
                        // The LEFT expression keeps the code up to and including its last
                        // separator. For 'ABC/12' and '/', LEN is 6 and CHARINDEX in '21/CBA' is
                        // 3, so LEFT takes 6-3+1 = 4 characters, 'ABC/'. For that reason
                        // codeBeginsWith must end with the separator.
                        Sql.Append(@"
SELECT TOP 1 BaseDistributionCode AS Code
FROM   SCContractBaseDistCodes
WHERE  IsCustomDistributionCode = 1
AND    LEFT(BaseDistributionCode, LEN(BaseDistributionCode) - CHARINDEX([@Separator],REVERSE(BaseDistributionCode))+1) = [@CodeStartsWith]
ORDER BY BaseDistributionCodeID DESC");
                        Sql.addString("@Separator", separator);
                        Sql.addString("@CodeStartsWith", codeBeginsWith);
                        break;

                    case Consts.enumCustomDistributionType.DealByDeal:
                        Sql.Append(@"
SELECT TOP 1 BaseDistributionCode AS Code
FROM   SCContractBaseDistCodes
WHERE  IsCustomDistributionCode = 1
AND    LEFT(BaseDistributionCode, LEN(BaseDistributionCode) - CHARINDEX([@Separator],REVERSE(BaseDistributionCode))+1) = [@CodeStartsWith]
ORDER BY BaseDistributionCodeID DESC");
                        Sql.addString("@Separator", separator);
                        Sql.addString("@CodeStartsWith", codeBeginsWith);
                        break;

                    // OverageMinimum applies the same prefix test to ContractOverageType in
                    // SCContractOverageTypes.
                    case Consts.enumCustomDistributionType.OverageMinimum:
                        Sql.Append(@"
SELECT TOP 1 ContractOverageType AS Code
FROM   SCContractOverageTypes
WHERE  IsCustomDistributionCode = 1
AND    LEFT(ContractOverageType, LEN(ContractOverageType) - CHARINDEX([@Separator],REVERSE(ContractOverageType))+1) = [@CodeStartsWith]
ORDER BY ContractOverageTypeID DESC");
                        Sql.addString("@Separator", separator);
                        Sql.addString("@CodeStartsWith", codeBeginsWith);
                        break;

                    default:
                        // The bare catch below also catches this exception, so an unsupported type
                        // returns 1.
                        throw new ApplicationException("Unsupported enumerated type value: ");
                }

                // Only the first record is read. The query's descending order on the ID column
                // makes it the most recently added match, not necessarily the highest sequence.
                if (Connection.ExecuteSQLStringWithRs(Sql, out results))
                {
                    strMaxCode = results.FieldValueString("Code");
                }

                Connection.CloseResults(results);

                if (!string.IsNullOrEmpty(strMaxCode))
                {
                    // The sequence is the text after the last '/', so 'ABC/12' gives 12 and the
                    // method returns 13. A non-numeric tail throws into the catch, and the default
                    // is returned.
                    string sequence = (strMaxCode).Split(new char[] { '/' }).Last();
                    return sequenceNumber = Convert.ToInt32(sequence) + 1;
                }

                return sequenceNumber;
            }
            catch
            {
                return sequenceNumber;
            }
        }

        public bool ReplaceDistributionCode(string oldContractNumber, string newContractNumber)
        {
            SQLString sql = new SQLString();
            // The length of the CompanyWide description plus one, used as the number of leading
            // characters to skip before the contract number.
            int prefixLenth = (Consts.enumCustomDistributionType.CompanyWide.GetEnumDescription()).Length + 1;

            try
            {
                // SUBSTRING takes the part between the prefix and the last '/'. With prefixLength
                // 3 and 'XY-C100/4', LEN is 9 and CHARINDEX in '4/001C-YX' is 2, so it takes 9-3-2
                // = 4 characters from position 4, giving 'C100'.
                sql.Append(@"
UPDATE SCContractBaseDistCodes 
SET    BaseDistributionCode = REPLACE(BaseDistributionCode, [@oldContractNumber], [@newContractNumber])
WHERE  IsCustomDistributionCode = 1
AND    SUBSTRING(BaseDistributionCode, [@prefixLength] +1 , 
                    LEN(BaseDistributionCode) - [@prefixLength] - CHARINDEX('/',REVERSE(BaseDistributionCode))) = [@oldContractNumber]");
                sql.addInt("@prefixLength", prefixLenth);
                // REPLACE swaps every occurrence of the old number in a matching code, not only
                // the part that was isolated.
                sql.addString("@oldContractNumber", oldContractNumber);
                sql.addString("@newContractNumber", newContractNumber);
                Connection.ExecuteSQLString(sql);

                sql.Append(@"
UPDATE SCContractOverageTypes 
SET    ContractOverageType = REPLACE(ContractOverageType, [@oldContractNumber], [@newContractNumber])
WHERE  IsCustomDistributionCode = 1
AND    SUBSTRING(ContractOverageType, [@prefixLength] + 1, 
                    LEN(ContractOverageType) - [@prefixLength] - CHARINDEX('/', REVERSE(ContractOverageType))) = [@oldContractNumber]");
                sql.addInt("@prefixLength", prefixLenth);
                sql.addString("@oldContractNumber", oldContractNumber);
                sql.addString("@newContractNumber", newContractNumber);
                Connection.ExecuteSQLString(sql);
                // This is reached only when neither update threw. Any exception returns false.
                return true;
            }
            catch
            {
                return false;
            }
        }

    }
}
