// Stands in for the Windows Runtime's Microsoft Store and user APIs (Windows.Services.Store,
// Windows.System): no Windows user is signed in to a store here, so there is no store context,
// nothing is licensed, no product is offered and no purchase succeeds.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Windows.System
{
    public enum UserAuthenticationStatus
    {
        Unauthenticated,
        LocallyAuthenticated,
        RemotelyAuthenticated
    }

    public enum UserType
    {
        LocalUser,
        RemoteUser,
        LocalGuest,
        RemoteGuest
    }

    public static class KnownUserProperties
    {
        public static string AccountName => "AccountName";
        public static string FirstName => "FirstName";
        public static string LastName => "LastName";
    }

    public sealed class User
    {
        private User()
        {
        }

        public UserAuthenticationStatus AuthenticationStatus { get; private set; }

        public UserType Type { get; private set; }

        /// <summary>
        /// The users signed in to Windows with a store account: none.
        /// </summary>
        public static Task<IReadOnlyList<User>> FindAllAsync()
        {
            return Task.FromResult<IReadOnlyList<User>>(new User[0]);
        }

        public Task<object> GetPropertyAsync(string value)
        {
            return Task.FromResult<object>(null);
        }
    }
}

namespace Windows.Services.Store
{
    using Windows.System;

    public enum StorePurchaseStatus
    {
        Succeeded,
        AlreadyPurchased,
        NotPurchased,
        NetworkError,
        ServerError
    }

    public sealed class StorePurchaseResult
    {
        public StorePurchaseStatus Status { get; internal set; }

        public Exception ExtendedError { get; internal set; }
    }

    public sealed class StorePrice
    {
        public string CurrencyCode { get; internal set; }

        public string FormattedPrice { get; internal set; }
    }

    public sealed class StoreSku
    {
        public string CustomDeveloperData { get; internal set; }
    }

    public sealed class StoreProduct
    {
        public string StoreId { get; internal set; }

        public string Title { get; internal set; }

        public string Description { get; internal set; }

        public string ExtendedJsonData { get; internal set; }

        public StorePrice Price { get; internal set; }

        public IReadOnlyList<StoreSku> Skus { get; internal set; }
    }

    public sealed class StoreProductQueryResult
    {
        public IReadOnlyDictionary<string, StoreProduct> Products { get; } = new Dictionary<string, StoreProduct>();
    }

    public sealed class StoreLicense
    {
        public DateTimeOffset ExpirationDate { get; internal set; }
    }

    public sealed class StoreAppLicense
    {
        public IReadOnlyDictionary<string, StoreLicense> AddOnLicenses { get; } = new Dictionary<string, StoreLicense>();
    }

    public sealed class StoreContext
    {
        private StoreContext()
        {
        }

        public static StoreContext GetForUser(User user)
        {
            return new StoreContext();
        }

        /// <summary>
        /// The app's licence: no add-on is licensed.
        /// </summary>
        public Task<StoreAppLicense> GetAppLicenseAsync()
        {
            return Task.FromResult(new StoreAppLicense());
        }

        /// <summary>
        /// The add-ons offered: none.
        /// </summary>
        public Task<StoreProductQueryResult> GetAssociatedStoreProductsAsync(IEnumerable<string> productKinds)
        {
            return Task.FromResult(new StoreProductQueryResult());
        }

        /// <summary>
        /// A purchase: never made.
        /// </summary>
        public Task<StorePurchaseResult> RequestPurchaseAsync(string storeId)
        {
            return Task.FromResult(new StorePurchaseResult { Status = StorePurchaseStatus.NotPurchased });
        }
    }
}
