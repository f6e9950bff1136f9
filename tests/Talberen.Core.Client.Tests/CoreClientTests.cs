/*
 * Tests for client-side helpers. They cover date-constant expressions, the string ciphers,
 * building the submission JSON from a data file document, the reference field XML round trip, and
 * cloning and comparing adapter and reference data. Each test builds its own objects. Only the
 * submission test touches the disk, with a temp file it deletes in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using Talberen.Core.ClientData;
using Talberen.Core.ClientData.ReferenceData;
using Talberen.Core.ClientData.Transaction;
using Talberen.Core.ClientData.Resources;
using Talberen.Core.ClientUtility;
using Talberen.Core.FinxServiceProxy.Data.Models;
using Talberen.Core.FinxServiceProxy.Data.SAPUpload;
using Talberen.Core.FinxServiceProxy.Data.UtilityClasses.SubmissionModel;
using Xunit;

namespace Talberen.Core.Client.Tests
{
    public class CoreClientTests
    {
        // 004: date constants resolve against today; a bad expression gets its message from AppResource.
        [Fact]
        public void DateConstantsResolveAndBadExpressionsReadTheirResource()
        {
            // "Today + 5" resolves to today plus five days, written as yyyyMMdd.
            Assert.Equal(DateTime.Now.Date.AddDays(5).ToString("yyyyMMdd"), new DateConstantManipulator("Today + 5").ConvertConstExpToValue());
            // EndOfYear gives the current year followed by "1231".
            Assert.Equal(DateTime.Now.Date.ToString("yyyy") + "1231", new DateConstantManipulator("EndOfYear").ConvertConstExpToValue());
            // An unknown expression fails in the constructor, before any conversion is tried.
            var ex = Assert.Throws<Exception>(() => new DateConstantManipulator("Yesterday"));
            Assert.Equal("Expression type is not DateExp", ex.Message);
            // Asking for a resource manager that does not exist throws ArgumentException rather
            // than returning null.
            Assert.Throws<ArgumentException>(() => CoreResourceLocator.Current.GetValue("NoSuchManager", "IDM_Key"));
        }

        // 006: the DES string cipher and the AES helpers round-trip; a bad cipher text is reported, not thrown.
        [Fact]
        public void EncryptionHandlerRoundTrips()
        {
            // The input holds a non-ASCII character and quotes, so the round trip must keep both.
            string cipher = EncryptionHandler.EncryptString("<Script Name=\"ä1\"/>");
            Assert.NotEqual("<Script Name=\"ä1\"/>", cipher);
            Assert.Equal("<Script Name=\"ä1\"/>", EncryptionHandler.DecryptString(cipher));
            // The overload with an out parameter reports bad input by returning false and giving
            // an empty string, instead of throwing.
            Assert.False(EncryptionHandler.DecryptString("not base64!", out string plain));
            Assert.Equal(string.Empty, plain);

            // Short strings are turned into a 32-byte key and a 16-byte IV.
            byte[] key = EncryptionHandler.ConvertStringTo32ByteKey("k3y"), iv = EncryptionHandler.ConvertStringTo16ByteKey("iv");
            // The AES helper returns Base64 text, but decryption takes bytes, so the result is
            // decoded from Base64 first.
            string aes = EncryptionHandler.EncryptStringToBytes_Aes("secret", key, iv);
            Assert.Equal("secret", EncryptionHandler.DecryptStringFromBytes_Aes(Convert.FromBase64String(aes), key, iv));
        }

        // 009: a data file document becomes the submission JSON the Finx client posts.
        [Fact]
        public void DataFileDocumentBecomesSubmissionJson()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            File.WriteAllBytes(path, new byte[] { 1, 2, 3 });
            try
            {
                Guid store = Guid.NewGuid();
                var doc = new TxDataFileDoc { FileName = path, Title = "Budget", StoreRefId = store.ToString(), Version = "V3.0", ScriptVersion = "V12.0", ScriptStoreId = "lib-1" };
                // Besides the JSON, the converter returns the library id, solution id and data
                // file id, and whether the document was revised.
                string json = new SubmissionModelConverterController().CreateJsonForDocuments(new List<Document> { doc }, out string libraryId, out string solutionId, out string dataFileId, out bool revised);

                Assert.Equal("lib-1", libraryId);
                Assert.Equal(store.ToString(), solutionId);
                Assert.Equal(doc.UniqueID.ToString(), dataFileId);
                Assert.False(revised);
                JObject model = JObject.Parse(json);
                // "V3.0" becomes "3" and "V12.0" becomes "12".
                Assert.Equal("3", (string)model["DataFile"][0]["Version"]);
                Assert.Equal("12", (string)model["DataFile"][0]["ScriptVersion"]);
                // The title gets the file's extension added: "Budget" becomes "Budget.xlsx".
                Assert.Equal("Budget.xlsx", (string)model["DataFile"][0]["Title"]);
                // The file's three bytes are embedded as Base64 in FileContents.
                Assert.Equal(Convert.ToBase64String(new byte[] { 1, 2, 3 }), (string)model["FileContents"][0]["FileBlob"]);
            }
            finally { File.Delete(path); }
        }

        // 004: a reference field written to the mapper XML is read back with its description.
        [Fact]
        public void ReferenceFieldDescriptionSurvivesTheMapperXml()
        {
            var data = new RFQAdapterData();
            data.Fields.Add(new ReferenceDataField { FieldName = "MATNR", FieldDescription = "Material", OutputFieldDetails = new ReferenceDataFieldOutputDetail() });

            // The field goes to the mapper XML and is read back as writer data, which must carry
            // the description.
            List<RFQAdapterWriterData> read = AdapterUtility.XmlToRFQAdapterWriterObject(AdapterUtility.ReferenceAdapterobjtoXML(new List<RFQAdapterData> { data }));

            Assert.Equal("Material", read[0].Fields[0].FieldDescription);
        }

        // 004: a clone of adapter data keeps its first-run flag and custom log run identifier.
        [Fact]
        public void TxAdapterDataCloneKeepsRunSettings()
        {
            TxAdapterData copy = new TxAdapterData { FirstRun = true, CustomLogFilterRunIdentifier = "run-7" }.Clone();

            Assert.True(copy.FirstRun);
            Assert.Equal("run-7", copy.CustomLogFilterRunIdentifier);
        }

        // 004: reference data compares unequal to null and to a fresh data source, without throwing.
        [Fact]
        public void ReferenceDataEqualsAnswersFalseForNullAndFreshSource()
        {
            // Comparing with null returns false instead of throwing.
            Assert.False(new ReferenceDataField { FieldName = "MATNR" }.Equals(null));
            var saved = new ReferenceDataDataSource { FileName = "/data/rates.xlsx", Type = "Excel", RowSource = "A1", SheetType = "Sheet" };
            // The sources differ only in FileName, which the second one lacks, and that alone
            // makes them unequal.
            Assert.False(saved.Equals(new ReferenceDataDataSource { Type = "Excel", RowSource = "A1", SheetType = "Sheet" }));
        }
    }
}
