/*
 * Provides the shared base for calls to a remote HTTP service. Session values such as user,
 * tenant, teamspace, token, credentials and base URL live in static properties backed by
 * ServiceConstants, and endpoint paths and URL templates are exposed as properties. Each call
 * through Request first checks the token expiry and, if needed, refreshes it under a static write
 * lock. It then rebuilds the HttpClient so the current credentials, Authorization token and a
 * newly shuffled identity header go out with the request. HTTP failures are mapped to
 * ConnectException, ClientException, ServerException or FinxBusinessException, and RequestAs turns
 * the body into a string or a JSON-deserialized object.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Talberen.Common.Logging;
using Talberen.Core.FinxServiceProxy.Data.Enums;
using Talberen.Core.FinxServiceProxy.Exception;
using System.Threading;
using System.Collections.Concurrent;
using System.Linq;
using System.Security.Principal;
using System.Web;

namespace Talberen.Core.FinxServiceProxy.Services
{
    /// <summary>
    /// Instances differ only in their HttpClient and RefreshTokenInProgress flag. Every session
    /// value is static, so setting one through any instance changes it for all of them.
    /// </summary>
    public class BaseService
    {
        public const string contenttype_applicationJson = "application/json";

        /// <summary>
        /// Static, so one token refresh at a time runs across all instances and threads.
        /// </summary>
        private static ReaderWriterLockSlim _readWriteLockSlim = new ReaderWriterLockSlim();
        /// <summary>
        /// Two-letter codes indexed by (sequence value - 1). They are concatenated in drawn order
        /// into the header's O field so the receiver can tell which value sits in which slot.
        /// </summary>
        private string[] headerSequenceArray = new string[] { "TT", "AI", "UI", "TK", "RN" };
        #region Constructor

        /// <summary>
        /// Blank or whitespace arguments leave the current static base URL and teamspace untouched.
        /// The client is built at the end, so it picks up whichever values are then in effect.
        /// </summary>
        public BaseService(string finxurl, string teamspaceid)
        {
            if (!String.IsNullOrWhiteSpace(finxurl))
            {
                FinxBaseUrl = finxurl;
            }
            if (!String.IsNullOrWhiteSpace(teamspaceid))
            {
                // Saves the teamspace id in effect before it is replaced, so
                // ResetCreds(resetTeamspaceID: true) can restore it.
                ServiceConstants.BackupCreds["TeamspaceID"] = TeamSpaceId;
                TeamSpaceId = teamspaceid;
            }
            CreateHttpClient();
        }
        /// <summary>
        /// Builds no client. Request creates one before each call, so the private HTTP helpers must
        /// only be reached through Request.
        /// </summary>
        public BaseService()
        {
        }
        #endregion

        #region Events

        /// <summary>
        /// Static, and raised by Request with a null sender when the token check reports failure.
        /// The request still goes ahead after raising it.
        /// </summary>
        public static event EventHandler<string> ApplicationCloseFinxEvent;

        #endregion

        #region Random Header
        /// <summary>
        /// Draws from 1..5 and keeps only unseen values until five are kept, so the result is
        /// always a permutation of 1..5. For example, draws 3,3,1,5,1,2,4 give [3,1,5,2,4];
        /// duplicate draws just cost extra loop turns.
        /// </summary>
        private List<int> generateRandonSequence()
        {
            List<int> lstSequiencenNUmber = new List<int>();
            int x = 0;
            var rnd = new Random();
            do
            {
                int randomValue = rnd.Next(1, 6);
                if (!lstSequiencenNUmber.Contains(randomValue))
                {
                    lstSequiencenNUmber.Add(randomValue);
                    x++;
                }
            } while (x < 5);
            return lstSequiencenNUmber;
        }

        /// <summary>
        /// The order actually used is a fresh permutation drawn inside this method, not the one
        /// passed in.
        /// </summary>
        private SamlHeader CreateHeaderObject(List<int> randomSequence)
        {
            randomSequence = generateRandonSequence();
            SamlHeader samlHeader = new SamlHeader();
            SamlHeaderComponent headerComponent = new SamlHeaderComponent();
            int iStart = 0;
            string strReplace = string.Empty;

            string[] val = new string[5];

            // Trace for [3,1,5,2,4]: O becomes "UITTRNAITK", and the slots get UserId, TenantId, a
            // random number, the teamspace (or tenant) id and the UTC ticks, in that order.
            foreach (int i in randomSequence)
            {
                strReplace += headerSequenceArray[i - 1];
                switch (i)
                {
                    case 1:
                        val[iStart++] = TenantId;
                        break;
                    case 2:
                        // Falls back to TenantId when no teamspace is set, so this slot is never
                        // left for a null teamspace.
                        val[iStart++] = !string.IsNullOrEmpty(TeamSpaceId) ? TeamSpaceId : TenantId;
                        break;
                    case 3:
                        val[iStart++] = UserId;
                        break;
                    case 4:
                        val[iStart++] = DateTime.UtcNow.Ticks.ToString();
                        break;
                    case 5:
                        var rnd = new Random();
                        val[iStart++] = rnd.Next().ToString();
                        break;
                    default:
                        break;
                }

            }
            // _v1.._v5 hold the values in drawn order, not by meaning, so O is needed to read them
            // back.
            headerComponent._v1 = val[0];
            headerComponent._v2 = val[1];
            headerComponent._v3 = val[2];
            headerComponent._v4 = val[3];
            headerComponent._v5 = val[4];
            samlHeader.H = headerComponent;
            samlHeader.O = strReplace;

            return samlHeader;
        }

        #endregion
        #region Common Creds / Token Properties
        /// <summary>
        /// Each static property reads and writes ServiceConstants directly. No copy is kept here,
        /// and changes are visible process-wide.
        /// </summary>
        public static string UserId { set => ServiceConstants.UserId = value; get => ServiceConstants.UserId; }
        public static AuthType FinxAuthType { set => ServiceConstants.FinxAuthType = value; get => ServiceConstants.FinxAuthType; }
        public static string TenantId { get => ServiceConstants.TenantId; set => ServiceConstants.TenantId = value; }
        public static string IdentifierId { get => ServiceConstants.IdentifierId; set => ServiceConstants.IdentifierId = value; }
        public static string PublicXmlIdentifier { get => ServiceConstants.PublicXmlIdentifier; set => ServiceConstants.PublicXmlIdentifier = value; }
        public static long ExpiryTicks { get => ServiceConstants.ExpiryTicks; set => ServiceConstants.ExpiryTicks = value; }
        public static long TokenEndOfLife { get => ServiceConstants.TokenEndOfLife; set => ServiceConstants.TokenEndOfLife = value; }

        /// <summary>
        /// url of I.O
        /// </summary>
        public static string FinxBaseUrl
        {
            get
            {
                // Because the getter throws FinxBusinessException when the URL is blank, every URL
                // property that prepends FinxBaseUrl throws too. Relative paths such as LoginUrl
                // do not.
                if (string.IsNullOrWhiteSpace(ServiceConstants.FinxBaseUrl))
                {
                    TalberenLogger.Instance.LogError("Base URL is not set");
                    throw new FinxBusinessException("Base URL is not set");
                }

                return ServiceConstants.FinxBaseUrl;
            }
            set => ServiceConstants.FinxBaseUrl = value;
        }
        /// <summary>
        /// current teamspace in which all operatino  needs to be performed
        /// </summary>
        public static string TeamSpaceId { get => ServiceConstants.TeamSpaceId; set => ServiceConstants.TeamSpaceId = value; }
        /// <summary>
        /// current teamspace settings as default app for which all operations needs to be performed
        /// </summary>
        public static string DefaultTeamspaceId { get => ServiceConstants.DefaultTeamspaceId; set => ServiceConstants.DefaultTeamspaceId = value; }
        public static string TeamSpaceName { get => ServiceConstants.TeamSpaceName; set => ServiceConstants.TeamSpaceName = value; }
        /// <summary>
        /// fetch apptoken for user in static variable
        /// </summary>
        public static string AuthToken { set => ServiceConstants.AuthToken = value; get => ServiceConstants.AuthToken; }
        #endregion

        #region Common Properties

        /// <summary>
        /// Relative paths. The HttpClient built here has no BaseAddress, so the caller must prefix
        /// the base URL before passing them to Request.
        /// </summary>
        public string AuthTypeUrl => "/svr/api/v1/common/infra/pinghost";
        public string GetSamlLoginUrl => "/svr/api/v1/ug/auth/samlLogin";
        public static NetworkCredential Creds { get => ServiceConstants.Creds; set => ServiceConstants.Creds = value; }

        public string PublishUrl => "/svr/api/v1/is/Publish";
        /// <summary>
        /// The "as" casts give null when the stored value is missing or of another type. Creds is
        /// restored on every call, whatever the two flags say.
        /// </summary>
        public static void ResetCreds(bool resetUserID = true, bool resetTeamspaceID = true)
        {
            if (resetUserID)
                UserId = ServiceConstants.BackupCreds["UserID"] as string;
            if (resetTeamspaceID)
                TeamSpaceId = ServiceConstants.BackupCreds["TeamspaceID"] as string;
            Creds = ServiceConstants.BackupCreds["Creds"] as NetworkCredential;
        }

        /// <summary>
        /// Pairs with ResetCreds: values stored here under "UserID", "TeamspaceID" and "Creds" are
        /// the ones ResetCreds puts back.
        /// </summary>
        public static void BackupCreds(bool BackupUserID = true, bool BackupTeamspaceID = true, bool BackupCreds = true)
        {
            if (BackupUserID)
                ServiceConstants.BackupCreds["UserID"] = UserId;
            if (BackupTeamspaceID)
                ServiceConstants.BackupCreds["TeamspaceID"] = TeamSpaceId;
            if (BackupCreds)
                ServiceConstants.BackupCreds["Creds"] = Creds;
        }

        #endregion
        #region Common Properties : Teamspace related

        public string TeamspaceFrurl => FinxBaseUrl + "/svr/api/v1/fr/";
        public string PermissionsURL => FinxBaseUrl + "/svr/api/v1/ug/auth/Permissions";

        /// <summary>
        /// The {n} placeholders are filled by callers with string.Format. FinxBaseUrl is read each
        /// time the property is read.
        /// </summary>
        public string SolutionPermissionsURL => FinxBaseUrl + "/svr/api/v1/fr/library/{0}/solutions/{1}/userpermissions";

        public string CheckServiceNameUrl => "/svr/api/v1/is/Validate/{0}";
        public string GetFileByNameUrl => FinxBaseUrl + "/svr/api/v1/fr/library/solutions/content?libraryname={0}&solutionname={1}";
        //solution/input file content
        public string GetInputFileUrl => FinxBaseUrl + "/svr/api/v1/fr/library/{0}/solutions/{1}/inputfiles/{2}/content";
        public string GetSuppurdingDocUrl => FinxBaseUrl + "/svr/api/v1/fr/library/{0}/solutions/{1}/supportingdocs/{2}/content";
        public string GetSupportingDocForDataItemUrl => FinxBaseUrl + "/svr/api/v1/fr/library/{0}/solutions/{1}/dataitem/{2}/supportingdocs/{3}/content";
        public string GetScriptFileUrl => FinxBaseUrl + "/svr/api/v1/fr/library/{0}/solutions/{1}/scripts/{2}/content";

        public string GetDataFileURL => FinxBaseUrl + "/svr/api/v1/fr/library/{0}/solutions/{1}/dataitem/{2}/content";
        //solution/get list
        public string TeamspaceGetAllSolutionurl => FinxBaseUrl + "/svr/odata/v1/LibraryOdata/GetScriptSolutions(libraryid='{0}')";

        public string TeamspaceGetSolutionTemplate => FinxBaseUrl + "/svr/odata/v1/LibraryOdata/getSolutionTemplate(libraryid='{0}')?$filter=DataTemplateName ne null";
        public string GetDataFilePropertiesUrl => FinxBaseUrl + "/svr/api/v1/fr/library/{0}/solutions/{1}/dataitem/{2}";

        //solution/get file content
        public string TeamspaceSolutionurl => FinxBaseUrl + "/svr/api/v1/fr/library/{0}/solutions/{1}/content";
        public string TeamspaceSolutionurlForReference => FinxBaseUrl + "/svr/api/v1/fr/library/{0}/refsolutions/{1}/QuerySolution/content";
        public string TeamspaceSolutionTemplateUrl => FinxBaseUrl + "/svr/api/v1/fr/library/{0}/solutions/{1}/template/content";

        public string GetDataFilesURL => FinxBaseUrl + "/svr/odata/v1/LibraryOdata/getsolutiondataitems(libraryId='{0}',solutionid='{1}')";
        #endregion

        #region Common properties : UserGroup relate
        /// <summary>
        /// Formatted with the TeamSpaceId current at each read, so a later teamspace change alters
        /// the returned URL.
        /// </summary>
        public string TeamspaceUgurl => FinxBaseUrl + string.Format("/svr/api/v1/ug/teamspaces/{0}", TeamSpaceId);
        public string AllteamspaceUgurl => FinxBaseUrl + "/svr/api/v1/ug/teamspaces/";

        public string SetDefaultAppUrl => FinxBaseUrl + "/svr/api/v1/ug/users/teamspace/default";
        public string SAPPolicyURL => FinxBaseUrl + "/svr/api/v1/ug/teamspaces/Policies/Users/{0}/{1}";
        public string ApiUgUrl => FinxBaseUrl + "/svr/api/v1/ug/";

        public string SapCredentialsPosturl => "/svr/api/v1/ug/user/UserCreds/";
        public string SapCredentialsGetURL => "/svr/odata/v1/OdataUG/getCreds()";

        public string SapCredentialsUpdateURL => "/svr/api/v1/ug/user/UserCreds/{0}/update";

        public string SapCredentialsDeleteURL => "/svr/api/v1/ug/user/UserCreds/delete";

        public string WindowsCredentialUrl => FinxBaseUrl + "/svr/odata/v1/OdataUG/getCreds()?$filter=CredsType\u00A0eq 'WindowsCreds'";

        public string ApplicationDefaultsGetUrl => "/svr/api/v1/ug/teamspace/{0}/defaults/rt/{1}/{2}";
        public string ApplicationDefaultsPutUrl => "/svr/api/v1/ug/teamspace/{0}/defaults/rt/user/update";
        public string ReviewProcessUrl => "/svr/api/v1/wf/solution/GetOOBSolutions";
        public string LiscenceCheckinUrl => "/svr/api/v1/ug/license/checkin";
        public string LiscenceCheckoutUrl => "/svr/api/v1/ug/license/checkout";
        public string ReviewersUrl => "/svr/api/v1/ug/roles/";
        public string SapServerUrl => "/svr/api/v1/ug/sap";
        /// <summary>
        /// Teamspace id is concatenated at read time, like TeamspaceUgurl.
        /// </summary>
        public string DelelteSapServerUrl => "svr/api/v1/ug/teamspaces/" + TeamSpaceId + "/SAP/delete";
        public string ScheduleJobUrl => "/svr/api/v1/ug/scheduler/autorun";

        #endregion

        #region Common properties : Work Flow 

        public string GetTaskUrl => "/svr/odata/v1/OdataWF/GetMyAppTasks()";
        /// <summary>
        /// Ends with "eq ", so the caller appends the FileId value to complete the OData filter.
        /// </summary>
        public string GetByIdTaskUrl => "/svr/odata/v1/OdataWF/GetMyAppTasks()?$filter=FileId eq ";
        public string CompleteTaskUrl => "/svr/api/v1/wf/Task/CompleteTask";
        public string UpdateTaskUrl => "/svr/api/v1/wf/Task/reassignTask";
        public string SetReviewDateTaskUrl => "/svr/api/v1/wf/Task/SetReviewDate/{0}";

        #endregion

        #region Common Properties : I.O

        public string LoginUrl => "/svr/api/v1/ug/auth/login";
        public string InfraServiceURl => "/svr/api/v1/common/infra/getActiveNodes";
        public string InfraManagementUrl => "/svr/api/v1/common/infra";
        public string JobManagementUrl => "/svr/api/v1/is/job/update";
        public string ProcessHistoryUrl => BaseService.FinxBaseUrl + "/svr/api/v1/wf/process";
        public string ReAssigneesUrl => BaseService.FinxBaseUrl + "/svr/api/v1/wf/Task/GetReassignees";

        public string FileSubmitUrl => BaseService.FinxBaseUrl + "/svr/api/v1/fr/library/{0}/solutions/syncsubmit";
        public string DataFileSubmitUrl => BaseService.FinxBaseUrl + "/svr/api/v1/fr/library/{0}/solutions/{1}/syncsubmit";
        public string DataFileUpdateUrl => BaseService.FinxBaseUrl + "/svr/api/v1/fr/library/{0}/solutions/{1}/dataitem/{2}/syncsubmit";
        public string DataFileResubmitUrl => BaseService.FinxBaseUrl + "/svr/api/v1/fr/library/{0}/solutions/{1}/dataitem/{2}/resubmit/syncsubmit";
        public string ReviseDataTemplateUrl => BaseService.FinxBaseUrl + "/svr/api/v1/fr/library/{0}/solutions/{1}/template/syncsubmit";

        public string CheckBySolutionNameUrl => BaseService.FinxBaseUrl + "/svr/api/v1/fr/library/{0}/solutions/checkbyname?name={1}";
        public string CheckByDataFileNameUrl => BaseService.FinxBaseUrl + "/svr/api/v1/fr/library/{0}/solutions/{1}/checkbyname?name={2}";

        public string GetLibrariesforSubmitUrl => BaseService.FinxBaseUrl + "/svr/odata/v1/LibraryOdata/getLibrariesForSubmit()?$filter=Type  eq 'Transaction' or Type eq 'Query' or Type eq 'ExcelSolution'";
        public string GetLibrariesUrl => BaseService.FinxBaseUrl + "/svr/odata/v1/LibraryOdata/getLibraries()?$filter=Type  eq 'Transaction' or Type eq 'Query' or Type eq 'ExcelSolution' or Type eq 'ReferenceData'";

        public string GetReviewerListSolutionUrl => BaseService.FinxBaseUrl + "/svr/api/v1/ug/roles/{0}/Library/{1}/users";
        public string GetReviewerListTemplateUrl => BaseService.FinxBaseUrl + "/svr/api/v1/ug/roles/{0}/Library/{1}/Solution/{2}/users";
        public string DataDictionaryUrl => BaseService.FinxBaseUrl + "/svr/api/v1/fr/DataDictionary/syncsubmit";

        #endregion

        #region RFQ URL

        public string RFQSubmitDataUrl => "/svr/api/v1/fr/library/{0}/refsolutions/{1}/SaveData";
        public string RFQCheckDataVersionUrl => "/svr/api/v1/fr/library/{0}/refsolutions/{1}/CheckDataVersion/{2}";
        public string RFQGetDataVersionUrl => "/svr/api/v1/fr/library/{0}/refsolutions/{1}/GetDataVersion";
        public string RFQGetDataUrl => "/svr/api/v1/fr/library/{0}/refsolutions/{1}/Data";
        #endregion

        #region Sql Connection URl

        public string SqlConnectionUrl => BaseService.FinxBaseUrl + "/svr/odata/v1/OdataUG/GetDatabasesTeamspace()?$filter=ConnectionType eq 1 and  AppliesToSQL eq true";

        #endregion

        /// <summary>
        /// Per instance; true only while RefreshToken runs on this instance, and reset in its
        /// finally block.
        /// </summary>
        public bool RefreshTokenInProgress { get; set; }

        #region Solution Custom Properties
        public string CustomColumnPropertiesUrl => FinxBaseUrl + "/svr/api/v1/fr/library/{0}/solutions/{1}/customfields?fieldviewtype=Sync";
        #endregion

        #region GET ALL Solutions With Tasks URL 
        public string GetAllSolutionsWithTasksURL => "/svr/odata/v1/LibraryOdata/getAppSolutionswithTaskCountV2?$count=true&$filter=(ProcessDataItemType in (4))";

        public string GetAllMyTasksURL
        {
            get
            {
                return "/svr/odata/v1/OdataWF/GetMyAppTasks?$skip=0&$top=10&$count=true";
            }
        }

        public string GetAllMySolutionTasksURL
        {
            get
            {
                return "svr/odata/v1/OdataWF/GetMyAppTasks";
            }
        }

        public string GetSolutionSpecificCustomFields
        {
            get
            {
                // Placeholder order is reversed: argument {0} fills the solution slot and {1} the
                // library slot.
                return "svr/api/v1/fr/library/{1}/solutions/{0}/customfields?fieldviewtype=displayTask";
            }
        }

        public string GetTaskWithCustomFields
        {
            get
            {
                return "svr/api/v1/wf/Task/extended/{0}";
            }
        }

        public string ROILogURL => "/svr/api/v1/ug/roi";
        #endregion

        #region CreateHttpClient

        /// <summary>
        /// Replaced on every CreateHttpClient call; the previous instance is disposed once the new
        /// one is ready.
        /// </summary>
        private HttpClient client;

        /// <summary>
        /// Builds a complete client with auth handler, Accept header, optional service-auth
        /// headers, the h1 identity header and the Authorization token. Request calls it before
        /// each send, so every request carries current session values and a newly randomized h1.
        /// </summary>
        private void CreateHttpClient()
        {
            TalberenLogger.Instance.LogInformation("CreateHttpClient start");
            var httpClientHandler = new HttpClientHandler();

            HttpClient httpClient = new HttpClient();
            // With stored Creds the handler authenticates with them; otherwise it uses the
            // process's default credentials.
            if (Creds != null)
            {
                TalberenLogger.Instance.LogDebug("Creds are not null in CreateClient is");
                httpClient = new HttpClient(new HttpClientHandler()
                {
                    AllowAutoRedirect = true,
                    Credentials = Creds
                });
            }
            else
            {
                TalberenLogger.Instance.LogDebug("Creds are not null in CreateClient is : ");
                TalberenLogger.Instance.LogDebug("Setting default creds");
                httpClient = new HttpClient(new HttpClientHandler()
                {
                    AllowAutoRedirect = true,
                    UseDefaultCredentials = true
                });
            }
            httpClient.DefaultRequestHeaders.Accept.Clear();
            httpClient.DefaultRequestHeaders.Accept.Add(
                new MediaTypeWithQualityHeaderValue(contenttype_applicationJson));

            // One AES key and IV per client, used for both the s1 service id and the h1 header.
            var aesEncryptionKey = GenerateAESKey();

            if (!string.IsNullOrEmpty(WorkerHeaderObject.WorkerServiceToken))
            {
                httpClient.DefaultRequestHeaders.Add("ServiceAuth", HttpUtility.UrlEncode(WorkerHeaderObject.WorkerServiceToken));
                // s1 layout: RSA-encrypted AES key, AES IV as text, AES-encrypted ServiceId,
                // public key id, joined by "#;#".
                var _s1 = EncryptSHA(aesEncryptionKey.Key) + "#;#" + aesEncryptionKey.IV + "#;#" + EncryptedHeader(aesEncryptionKey, WorkerHeaderObject.ServiceId) + "#;#" + WorkerHeaderObject.PublickKeyId;
                httpClient.DefaultRequestHeaders.Add("s1", HttpUtility.UrlEncode(_s1));
            }
            // Serialized as JSON and sent as plain text unless a public key identifier is set.
            var header = CreateHeaderObject(generateRandonSequence());
            var strHeader = JsonConvert.SerializeObject(header);

            // With a public key, h1 carries base64 AES ciphertext, and k carries the RSA-encrypted
            // key, the IV text and IdentifierId so the receiver can decrypt it.
            if (!string.IsNullOrEmpty(PublicXmlIdentifier))
            {
                strHeader = EncryptedHeader(aesEncryptionKey, strHeader);
                var _k = EncryptSHA(aesEncryptionKey.Key) + "#;#" + aesEncryptionKey.IV + "#;#" + IdentifierId;
                // UrlEncode percent-encodes the control characters the 7-bit IV string can
                // contain, which keeps the header value sendable.
                httpClient.DefaultRequestHeaders.Add("k", HttpUtility.UrlEncode(_k));
            }

            httpClient.DefaultRequestHeaders.Add("h1", HttpUtility.UrlEncode(strHeader));

            if (!String.IsNullOrEmpty(AuthToken))
                httpClient.DefaultRequestHeaders.Add("Authorization", AuthToken);


            TalberenLogger.Instance.LogDebug("UserId in CreateClient is : " + UserId);
            TalberenLogger.Instance.LogDebug("TeamspaceId in CreateClient is : " + TeamSpaceId);
            TalberenLogger.Instance.LogDebug("TenantId in CreateClient is : " + TenantId);

            TalberenLogger.Instance.LogInformation("CreateHttpClient complete");

            client?.Dispose();
            client = httpClient;
        }

        /// <summary>
        /// Key and IV bytes are turned into strings with ASCII, each byte with its top bit cleared
        /// so that ASCII keeps it whole (a byte above 127 would become '?'). EncryptedHeader turns
        /// them back with ASCII, so both sides must keep the same encoding for the round trip to
        /// give the same bytes.
        /// </summary>
        public AESKeyIvModel GenerateAESKey()
        {
            var aesEncryptionKey = new AESKeyIvModel();
            var objAesCrypto = new AesCryptoServiceProvider();
            objAesCrypto.GenerateKey();
            objAesCrypto.GenerateIV();
            // Masking keeps each byte in 0..127: for example 0xC5 becomes 0x45 ('E'). The default
            // AES key is 32 bytes and the IV 16, so the strings are 32 and 16 characters long.
            aesEncryptionKey.Key = ASCIIEncoding.ASCII.GetString(objAesCrypto.Key.Select(b => (byte)(b & 0x7F)).ToArray());
            aesEncryptionKey.IV = ASCIIEncoding.ASCII.GetString(objAesCrypto.IV.Select(b => (byte)(b & 0x7F)).ToArray());

            return aesEncryptionKey;
        }

        /// <summary>
        /// Encrypts the ASCII bytes of the given string with the RSA public key in
        /// PublicXmlIdentifier and returns base64. No hashing takes place.
        /// </summary>
        public string EncryptSHA(string symmetricKey)
        {
            string private_key = string.Empty;
            try
            {
                byte[] Data_To_Encrypt = ASCIIEncoding.ASCII.GetBytes(symmetricKey);
                {
                    byte[] Encrypted_Data;
                    // Create a new instance of RSACryptoServiceProvider.
                    var xmlToken = PublicXmlIdentifier;
                    // The 2048 size only matters until FromXmlString imports the supplied key,
                    // whose size then applies.
                    using (var RSA = new RSACryptoServiceProvider(2048))
                    {

                        RSA.FromXmlString(xmlToken);
                        // false selects PKCS#1 v1.5 padding rather than OAEP; the receiver must
                        // decrypt with the same padding.
                        Encrypted_Data = RSA.Encrypt(Data_To_Encrypt, false);
                    }
                    private_key = Convert.ToBase64String(Encrypted_Data);
                }

            }
            catch { }
            // Any failure, such as an empty or malformed PublicXmlIdentifier, is swallowed and
            // yields an empty string, which then fills the first field of s1 or k.
            return private_key; ;
        }

        /// <summary>
        /// Uses the provider's default CBC mode with PKCS7 padding. For example, a 20-character
        /// header pads to 32 bytes and returns 44 base64 characters.
        /// </summary>
        public string EncryptedHeader(AESKeyIvModel aesModel, string header)
        {
            // ASCII turns any non-ASCII character in the header into '?' before encryption.
            byte[] data = Encoding.ASCII.GetBytes(header);

            var objAesCrypto = new AesCryptoServiceProvider();
            // Converting back with ASCII yields the exact 32 and 16 bytes only because
            // GenerateAESKey kept every byte below 128.
            objAesCrypto.Key = Encoding.ASCII.GetBytes(aesModel.Key);
            objAesCrypto.IV = Encoding.ASCII.GetBytes(aesModel.IV);

            var encryptor = objAesCrypto.CreateEncryptor();

            var edBuffer = encryptor.TransformFinalBlock(data, 0, data.Length);
            return Convert.ToBase64String(edBuffer);
        }
        #endregion

        /// <summary>
        /// `content is T` holds when T is string or a type string already is, such as object; then
        /// the raw body is returned. Any other T is JSON-deserialized from the body.
        /// </summary>
        protected T GetResultobject<T>(HttpResponseMessage response)
        {
            TalberenLogger.Instance.LogInformation("Getresultobject start");
            // Blocks on the read, so callers wait synchronously for the whole body.
            var content = (response.Content.ReadAsStringAsync().Result);
            if (content is T)
                return (T)Convert.ChangeType(content, typeof(string));
            else
            {
                T result = JsonConvert.DeserializeObject<T>(content);
                TalberenLogger.Instance.LogInformation("Getresultobject complete");

                return result;
            }
        }
        /// <summary>
        /// The shared client has no BaseAddress, so the URL must be absolute.
        /// </summary>
        private async System.Threading.Tasks.Task<HttpResponseMessage> Get(string url)
        {
            TalberenLogger.Instance.LogInformation("start Get Method");
            HttpResponseMessage response = await client.GetAsync(url).ConfigureAwait(false);
            TalberenLogger.Instance.LogInformation("complete Get Method");
            return response;
        }
        private async System.Threading.Tasks.Task<HttpResponseMessage> Post(string url, string content, string contenttype = "string")
        {
            TalberenLogger.Instance.LogInformation("start Post Method");
            StringContent stringContent = null;
            // Only the value "None" sends no body. Any other value, including the default
            // "string", sends UTF-8 JSON, because the media type is always application/json.
            if (contenttype != null && contenttype.Equals(Contenttype.None.ToString()))
            {
                stringContent = null;
            }
            else
            {
                stringContent = new StringContent(content, Encoding.UTF8, contenttype_applicationJson);
            }
            // Waits synchronously inside the async method, so the returned task is already
            // complete when Request inspects it.
            HttpResponseMessage response = client.PostAsync(url, stringContent).Result;

            TalberenLogger.Instance.LogInformation("complete Post Method");
            return response;
        }
        private async System.Threading.Tasks.Task<HttpResponseMessage> Put(string url, string content)
        {
            TalberenLogger.Instance.LogInformation("start Put Method");
            var stringContent = new StringContent(content, Encoding.UTF8, contenttype_applicationJson);
            HttpResponseMessage response = await client.PutAsync(url, stringContent).ConfigureAwait(false);
            TalberenLogger.Instance.LogInformation("complete Put Method");
            return response;
        }
        private async System.Threading.Tasks.Task<HttpResponseMessage> Delete(string url)
        {
            TalberenLogger.Instance.LogInformation("start Delete Method");
            HttpResponseMessage response = await client.DeleteAsync(url).ConfigureAwait(false);
            TalberenLogger.Instance.LogInformation("complete Delete Method");
            return response;
        }
        private async System.Threading.Tasks.Task<HttpResponseMessage> Head(string url)
        {
            TalberenLogger.Instance.LogInformation("start Head Method");
            // new Uri throws UriFormatException for a relative URL.
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Head, new Uri(url));
            HttpResponseMessage response = await client.SendAsync(request).ConfigureAwait(false);
            TalberenLogger.Instance.LogInformation("complete Head Method");
            return response;
        }

        /// <summary>
        /// The response is disposed as soon as the result object is built, so T must not depend on
        /// the open response.
        /// </summary>
        public T RequestAs<T>(RequestType requestType, string url, Dictionary<OptionKeys, string> options = null)
        {
            TalberenLogger.Instance.LogInformation("Start RequestAs Method");
            using (var response = Request(requestType, url, options))
            {
                TalberenLogger.Instance.LogInformation("complete RequestAs Method");
                return GetResultobject<T>(response);
            }
        }
        /// <summary>
        /// Returns true when the token has more than a 10-second margin left; otherwise it tries a
        /// refresh. Ticks are 100 ns, so 100,000,000 ticks is 10 s. Example: expiry 5 s away fails
        /// the margin and triggers RefreshToken.
        /// </summary>
        private bool IsTokenValid()
        {
            var currentTicks = DateTime.UtcNow.Ticks;
            //passing variation of 10 seconds time to access token
            var variation = 100000000;

            if ((currentTicks + variation) < ExpiryTicks)
            {
                return true;
            }
            else
            {
                try
                {
                    return RefreshToken();
                }

                catch
                {
                    // A thrown refresh error counts as valid. The request goes ahead with the
                    // current token, and the server's status code decides the outcome.
                    return true;
                }
            }
        }
        /// <summary>
        /// Holds the static write lock for the whole refresh so concurrent callers wait instead of
        /// refreshing in parallel.
        /// </summary>
        private bool RefreshToken()
        {
            bool success = false;
            _readWriteLockSlim.EnterWriteLock();
            try
            {
                Dictionary<string, string> dict = null;
                var currentTicks = DateTime.UtcNow.Ticks;
                //passing variation of 10 seconds time to access token
                var variation = 100000000;
                // Re-checks under the lock. A thread that waited while another refreshed sees the
                // new expiry and returns without a second refresh. The finally block still
                // releases the lock on this early return.
                if ((currentTicks + variation) < ExpiryTicks)
                {
                    return true;
                }

                RefreshTokenInProgress = true;

                UserAuthenticateService service = new UserAuthenticateService(FinxBaseUrl);

                // For SSO the JWT refresh result is returned directly, and the credential login
                // below is skipped.
                if (FinxAuthType == AuthType.SSO)
                {
                    return service.RefreshJWT();
                }

                // Without stored Creds, dict stays null and the login post is made with no
                // credential values.
                if (BaseService.Creds != null)
                {
                    dict = new Dictionary<string, string>();
                    dict.Add("Domain", Creds.Domain);
                    dict.Add("UserName", Creds.UserName);
                    dict.Add("Password", Creds.Password);
                }

                // success becomes true only if Post returns without throwing; its result is not
                // inspected. An exception propagates after finally runs, and IsTokenValid turns it
                // into true.
                service.Post(FinxBaseUrl, dict, "Studio");
                success = true;
            }
            finally
            {
                RefreshTokenInProgress = false;
                _readWriteLockSlim.ExitWriteLock();
            }
            return success;

        }
        /// <summary>
        /// Sends the request and returns the response only for 2xx status codes; any other outcome
        /// throws. Only HEAD, GET and POST are sent.
        /// </summary>
        protected HttpResponseMessage Request(RequestType requestType, string url, Dictionary<OptionKeys, string> options = null, bool checkFroRefresh = true)
        {
            System.Threading.Tasks.Task<HttpResponseMessage> result = null;
            // Passing false skips the expiry check and any refresh before sending.
            if (checkFroRefresh)
            {
                if (FinxAuthType != AuthType.SSO)
                {

                    if (!IsTokenValid())
                    {
                        // The event is only a signal: when the token check fails, execution
                        // continues and the request is still sent.
                        if (ApplicationCloseFinxEvent != null)
                            ApplicationCloseFinxEvent(null, "Error while refreshing token , application will now shutdown");
                    }
                }
                else if (FinxAuthType == AuthType.SSO)
                {

                    if (!IsTokenValid())
                    {
                        if (ApplicationCloseFinxEvent != null)
                            ApplicationCloseFinxEvent(null, "Error while refreshing token , application will now shutdown");
                    }
                }
            }

            TalberenLogger.Instance.LogInformation("Start Request Method");
            TalberenLogger.Instance.LogInformation("requestType : " + requestType);
            TalberenLogger.Instance.LogInformation("url : " + url);
            try
            {
                // Rebuilt on every call, so a refreshed AuthToken or changed ids made just above
                // are included.
                CreateHttpClient();
                switch (requestType)
                {
                    case RequestType.HEAD:
                        result = Head(url);
                        break;
                    case RequestType.GET:
                        result = Get(url);
                        break;
                    case RequestType.POST:
                        // For POST, options must be non-null and hold OptionKeys.Content. A
                        // missing Contenttype is added to the caller's own dictionary, which is
                        // therefore changed.
                        if (!options.ContainsKey(OptionKeys.Contenttype))
                        {
                            options.Add(OptionKeys.Contenttype, contenttype_applicationJson);
                        }
                        result = Post(url, options[OptionKeys.Content], options[OptionKeys.Contenttype]);
                        break;
                    // PUT, DELETE and any other type return null without sending anything.
                    default:
                        return null;

                }

                // IsFaulted is read before waiting. A task that fails later surfaces through
                // Result as an AggregateException and passes through the catch below.
                if (result.IsFaulted)
                {
                    TalberenLogger.Instance.LogError("Network related issues occured");
                    throw new ConnectException(result.Exception.Message);
                }

                if (!result.Result.IsSuccessStatusCode)
                {
                    TalberenLogger.Instance.LogError($"Exception thrown of type: {result.Result.StatusCode}");
                    // The status code is classified by its hundreds digit: 404 / 100 = 4 gives
                    // ClientException, 503 gives ServerException, and anything else, such as 304,
                    // gives FinxBusinessException.
                    switch ((int)result.Result.StatusCode / 100)
                    {
                        case 4: throw new ClientException(result.Result);
                        case 5: throw new ServerException(result.Result);
                        default: throw new FinxBusinessException(result.Result);
                    }
                }

                TalberenLogger.Instance.LogDebug("No error returning response");
                return result.Result;
            }
            catch (System.Exception ex)
            {
                // Logs and rethrows with "throw;" so the original stack trace is kept for callers.
                TalberenLogger.Instance.LogError("Exception thrown : ", ex);
                throw;
            }
        }
    }
}
