/*
 * Connects the app to the Microsoft Store for the Windows user who is signed in on this device. A
 * login method picks that user, builds a StoreContext for them, and reads their add-on licenses.
 * From the licenses it either updates the shared ELLEDEX.Constant.User.Instance state or reports
 * VIP status to the server. The same context is then used to list Store add-ons as GoodsInfo and
 * to run purchases. A login must have set microsoftStoreContext and microsoftUser before Purchase
 * is called; the listing method runs the login itself when the context is still null.
 */
using ELLEDEX.Business.Model.Adapter.Server;
using ELLEDEX.Business.Model.Basic;
using System.Collections.Generic;

using System;

using System.Linq;
using System.Threading.Tasks;

using Windows.Services.Store;
using Windows.System;
using Windows.Data.Json;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace ELLEDEX.Business.Service
{
    public class MicrosoftUserAccount
    {

        /// <summary>
        /// Holds the single shared instance, created the first time Instance is read and reused
        /// after that.
        /// </summary>
        public static MicrosoftUserAccount _Instance;

        internal MicrosoftUserAccount()
        {

        }

        public static MicrosoftUserAccount Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new MicrosoftUserAccount();
                }
                return _Instance;
            }
        }


        /// <summary>
        /// In the shown code DoPurchase sets IsSuccess only; SuccessMessage and PurchaseOrder are
        /// never assigned here.
        /// </summary>
        public class PayResult
        {
            public bool IsSuccess { get; set; }
            public string SuccessMessage { get; internal set; }
            public string PurchaseOrder { get; internal set; }
        }

        /// <summary>
        /// The Windows user chosen at login; DoPurchase reads its account and name properties after
        /// a successful purchase.
        /// </summary>
        User microsoftUser { get; set; }

        ELLEDEX.Constant.User userInfo { get; set; }

        /// <summary>
        /// Store context bound to microsoftUser; it is null until a login finds a user, and
        /// DoGetAllPrivilegeItem treats null as "log in first".
        /// </summary>
        StoreContext microsoftStoreContext { get; set; }

        /// <summary>
        /// Returns null, not an empty list, both when no matching Windows user exists and when the
        /// Store returns no add-ons, so callers must check for null.
        /// </summary>
        public async Task<List<GoodsInfo>> DoGetAllPrivilegeItem()
        {
            if (microsoftStoreContext == null)
            {
                if (!await DefaultUserLoginAsync(true))
                {
                    return null;
                }
            }
            List<GoodsInfo> result = new List<GoodsInfo>();
            var productQueryResult = await microsoftStoreContext.GetAssociatedStoreProductsAsync(new string[] { "Durable", "Consumable", "Subscription" });
            if (productQueryResult.Products.Count == 0)
            {
                return null;
            }
            // Sorts descending by the first SKU's CustomDeveloperData compared as strings, so the
            // values "9" and "10" would put "9" first.
            foreach (var product in productQueryResult.Products.OrderByDescending(x => x.Value.Skus[0].CustomDeveloperData))
            {
                var p = product.Value;
                // Products whose Store description is exactly "HIDDEN" are left out of the list.
                if (p.Description == "HIDDEN")
                {
                    continue;
                }
                // The list price is read from the first availability of the first
                // DisplaySkuAvailabilities entry in the product's extended JSON, not from
                // StoreProduct.Price.
                var AvailabilitiesKeyValuePair = JsonObject.Parse(p.ExtendedJsonData)["DisplaySkuAvailabilities"].GetArray()[0].GetObject();
                var price = AvailabilitiesKeyValuePair["Availabilities"].GetArray()[0].GetObject()["OrderManagementData"].GetObject()["Price"].GetObject()["ListPrice"].GetNumber();
                var SkuKeyValuePair = AvailabilitiesKeyValuePair["Sku"].GetObject();
                var buyCount = 0;
                // buyCount is the number of months per billing period: Year gives 12, Quarter
                // gives 3, Month gives 1, and any other unit stays 0; a product with no recurrence
                // policy gets 13.
                if (SkuKeyValuePair["RecurrencePolicy"].ValueType != JsonValueType.Null)
                {
                    string unit = SkuKeyValuePair["RecurrencePolicy"].GetObject()["Duration"].GetObject()["UnitType"].GetString();
                    if (unit == "Year")
                    {
                        buyCount = 12;
                    }
                    if (unit == "Month")
                    {
                        buyCount = 1;
                    }
                    if (unit == "Quarter")
                    {
                        buyCount = 3;
                    }
                }
                else
                {
                    buyCount = 13;
                }
                
                // A product without recurrence (buyCount 13) is flagged as recommended; discount
                // is always 1, and Unit and FormattedPrice come from the Store price object.
                GoodsInfo goodsInfo = new GoodsInfo()
                {
                    functionId = p.StoreId,
                    price = price,
                    Unit = p.Price.CurrencyCode,
                    buyCount = buyCount,
                    discount = 1,
                    subject = p.Title,
                    IsRecommand = buyCount == 13,
                    FormattedPrice = p.Price.FormattedPrice
                };
                result.Add(goodsInfo);
            }
            return result;
        }

        public Task<List<GoodsInfo>> GetAllPrivilegeItem()
        {
            return DoGetAllPrivilegeItem();
        }

        /// <summary>
        /// Counts as success only when the status is Succeeded and ExtendedError is null. It then
        /// marks the shared user as a Microsoft payer and stores the account name. The stored name
        /// is last name and first name joined with no space, so "B" and "A" become "BA".
        /// </summary>
        async Task<PayResult> DoPurchase(GoodsInfo privilegeItem)
        {
            var res = await microsoftStoreContext.RequestPurchaseAsync(privilegeItem.functionId);
            if (res.Status == StorePurchaseStatus.Succeeded && res.ExtendedError == null)
            {
                string accountName = (await this.microsoftUser.GetPropertyAsync(KnownUserProperties.AccountName)) as string;
                string firstName = (await this.microsoftUser.GetPropertyAsync(KnownUserProperties.FirstName)) as string;
                string lastName = (await this.microsoftUser.GetPropertyAsync(KnownUserProperties.LastName)) as string;
                ELLEDEX.Constant.User.Instance.IsMicrosoftPay = true;
                ELLEDEX.Constant.User.Instance.MicrosoftEmail = accountName;
                ELLEDEX.Constant.User.Instance.MicrosoftUserName = lastName + firstName;
                return new PayResult()
                {
                    IsSuccess = true
                };
            }
            else
            {
                return new PayResult()
                {
                    IsSuccess = false
                };
            }
        }

        public Task<PayResult> Purchase(GoodsInfo privilegeItem)
        {
            // The Store context is tied to the process window before the purchase request, so the
            // purchase dialog has an owner window; this step needs the context set by an earlier
            // login.
            AssociationWindow();
            return DoPurchase(privilegeItem);
        }

        /// <summary>
        /// 微软登陆
        /// </summary>
        async Task<bool> GetUserLogin()
        {
            // Takes the first user that is both locally authenticated and a local user; if there
            // is none, nothing is changed and false is returned.
            IReadOnlyList<User> users = await User.FindAllAsync();
            var users2 = users.ToArray<User>();
            User user = users2.Where(p => p.AuthenticationStatus == UserAuthenticationStatus.LocallyAuthenticated && p.Type == UserType.LocalUser).FirstOrDefault();
            if (user != null)
            {
                // A new userInfo is created, but the account details below are written to the
                // shared User.Instance.
                userInfo = new ELLEDEX.Constant.User();
                this.microsoftUser = user;
                string accountName = (await user.GetPropertyAsync(KnownUserProperties.AccountName)) as string;
                string firstName = (await user.GetPropertyAsync(KnownUserProperties.FirstName)) as string;
                string lastName = (await user.GetPropertyAsync(KnownUserProperties.LastName)) as string;
                ELLEDEX.Constant.User.Instance.Email = accountName;
                // Unlike DoPurchase, the display name here is "first last" with a space between
                // them.
                ELLEDEX.Constant.User.Instance.Name = $"{firstName} {lastName}";
                // The token is a fresh random GUID with its hyphens removed, 32 hex characters,
                // created on every login.
                ELLEDEX.Constant.User.Instance.token = Guid.NewGuid().ToString().Replace("-", "");
                ELLEDEX.Constant.User.Instance.isOnline = true;
                this.microsoftStoreContext = StoreContext.GetForUser(this.microsoftUser);
                IEnumerable<KeyValuePair<string, StoreLicense>> addOnLicenses;
                StoreAppLicense appLicense = await this.microsoftStoreContext.GetAppLicenseAsync();
                // Keeps the licenses that have a value, with the latest expiration first, so
                // First() is the longest-lasting add-on.
                addOnLicenses = from v in appLicense.AddOnLicenses
                                where v.Value != null
                                orderby v.Value.ExpirationDate.DateTime descending
                                select v;
                if (addOnLicenses != null && addOnLicenses.Count() > 0)
                {
                    DateTime dt = addOnLicenses.First().Value.ExpirationDate.DateTime;
                    // Marks the user VIP only if the latest expiration is at or after midnight at
                    // the start of tomorrow; an add-on that expires later today does not count. If
                    // licenses exist but all expire too soon, IsVIP keeps its old value, and only
                    // an empty license list sets it to false.
                    if (dt >= DateTime.Now.Date.AddDays(1))
                    {
                        ELLEDEX.Constant.User.Instance.IsVIP = true;
                        ELLEDEX.Constant.User.Instance.VIPExpireTime = addOnLicenses.First().Value.ExpirationDate.DateTime.ToString("yyyy-MM-dd");
                    }
                }
                else
                {
                    ELLEDEX.Constant.User.Instance.IsVIP = false;
                }
                return true;
            }else
                return false;
        }
        /// <summary>
        /// 微软登陆
        /// </summary>
        async Task<bool> DefaultLogin()
        {
            IReadOnlyList<User> users = await User.FindAllAsync();
            var users2 = users.ToArray<User>();
            User user = users2.Where(p => p.AuthenticationStatus == UserAuthenticationStatus.LocallyAuthenticated && p.Type == UserType.LocalUser).FirstOrDefault();
            if (user != null)
            {
                this.microsoftUser = user;
                string accountName = (await user.GetPropertyAsync(KnownUserProperties.AccountName)) as string;
                this.microsoftStoreContext = StoreContext.GetForUser(this.microsoftUser);
                IEnumerable<KeyValuePair<string, StoreLicense>> addOnLicenses;
                StoreAppLicense appLicense = await this.microsoftStoreContext.GetAppLicenseAsync();
                addOnLicenses = from v in appLicense.AddOnLicenses
                                where v.Value != null
                                orderby v.Value.ExpirationDate.DateTime descending
                                select v;
                if (addOnLicenses != null && addOnLicenses.Count() > 0)
                {
                    DateTime dt = addOnLicenses.First().Value.ExpirationDate.DateTime;
                    // The expiration time, with seconds, and the account name are pushed to the
                    // server only when the license runs past today and the local state is not yet
                    // VIP.
                    if (dt >= DateTime.Now.Date.AddDays(1) && !ELLEDEX.Constant.User.Instance.IsVIP)
                    {
                        ServerHelp serverHelp = new ServerHelp();
                        serverHelp.PushVipByMicrosoft(addOnLicenses.First().Value.ExpirationDate.DateTime.ToString("yyyy-MM-dd HH:mm:ss"), accountName);
                    }
                }
                else
                {
                    ELLEDEX.Constant.User.Instance.MicrosoftEmail = accountName;
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        public Task<bool> UserLoginAsync()
        {
            return DefaultLogin();
        }

        void AssociationWindow()
        {
            // The WinRT StoreContext is cast to the COM window-initialization interface.
            // MainWindowHandle is IntPtr.Zero when the process has no main window.
            IInitializeWithWindow initializeWithWindow= (IInitializeWithWindow)(object)microsoftStoreContext;
            Process currentProcess = Process.GetCurrentProcess();
            IntPtr intPtr = currentProcess.MainWindowHandle;
            initializeWithWindow.Initialize(intPtr);
        }
        public bool UserLogoutAsync()
        {
           
            return false;
        }

        public Task<bool> DefaultUserLoginAsync(bool useCache = true)
        {
            return DefaultLogin();
        }
        /// <summary>
        /// The Guid must match the Windows IInitializeWithWindow interface ID, and the order of its
        /// methods must stay as it is, for the COM cast in AssociationWindow to work.
        /// </summary>
        [ComImport]
        [Guid("3E68D4BD-7135-4D10-8018-9FB6D9F33FA1")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IInitializeWithWindow
        {
            void Initialize(System.IntPtr hwnd);
        }

    }
}
