using System;
using LaunchDarkly.Sdk;
using LaunchDarkly.Sdk.Client;
using Veldalin.Api.Models;

namespace Imports
{
    /// <summary>
    /// Keeps one client and its current context for the life of the service; Dispose closes the
    /// client.
    /// </summary>
    public sealed class LaunchDarklyService : ILaunchDarklyService, IDisposable
    {
        private const string Client_Side_Key = "YOUR-LAUNCHDARKLY-MOBILE-KEY";
        private readonly LdClient _launchDarklyClient;
        private Context _context;

        public LaunchDarklyService()
        {
            _context = Context.Builder("user")
                .Build();

            var configuration = Configuration
                .Builder(Client_Side_Key)
                .Offline(false)
                .Build();

            // Waits up to 15 seconds for first flags; after that, BoolVariation can return the
            // caller's default until flags arrive.
            _launchDarklyClient = LdClient.Init(configuration, _context, TimeSpan.FromSeconds(15));
        }

        /// <summary>
        /// Sets the user for the LaunchDarkly context
        /// </summary>
        /// <param name="user">A user from the Veldalin Api</param>
        public void SetUser(Veldalin.Api.Models.User user)
        {
            // Get app version
            var (major, minor, build, revision) = AppInfoHelper.GetApplicationVersionParts();
            
            // Build full version string
            var version = AppInfoHelper.GetApplicationVersion();

            // The user's email is the context key, as in SetContext, so each user is a context of
            // their own.
            _context = Context.Builder(user.Login)
                .Set("versionMajor", major)
                .Set("VersionMinor", minor)
                .Set("VersionBuild", build)
                .Set("VersionRevision", revision)
                .Set("Version", version)
                .Set("email", user.Login.ToLowerInvariant())
                .Set("userId", user.Id)
                .Build();

            // Replaces the client's context; flags evaluated afterwards follow this user, not the
            // anonymous context from the constructor.
            _launchDarklyClient.Identify(_context, TimeSpan.FromSeconds(15));
        }

        /// <summary>
        /// Sets the context of the LaunchDarkly service for the user.
        /// </summary>
        /// <param name="userEmail">The email address of the user. If null or empty, the context is treated as anonymous.</param>
        /// <param name="userId">The unique identifier of the user.</param>
        /// <param name="companyId">An optional identifier for the company associated with the user.</param>
        /// <param name="projectId">An optional identifier for the project associated with the user.</param>
        /// <remarks>
        /// The context is used to identify the user within the LaunchDarkly service.
        /// If the user is anonymous, a specialized context is built. Otherwise, an email-based context is used.
        /// The context includes the optional company and project identifiers if provided.
        /// </remarks>
        public void SetContext(string userEmail, long userId,
            long? companyId = null, long? projectId = null)
        {
            // With no email the user is anonymous under key "user"; otherwise the email is the
            // context key.
            var userBuilder = string.IsNullOrEmpty(userEmail)
                ? Context.Builder("user").Anonymous(true)
                : Context.Builder(userEmail).Set("email", userEmail).Set("user_id", userId);

            // Company and project attributes are set only when given, so targeting rules on them
            // match nothing for a null id.
            if (companyId is not null)
            {
                userBuilder.Set("company_id", companyId.Value);
            }

            if (projectId is not null)
            {
                userBuilder.Set("project_id", projectId.Value);
            }

            // The product context goes in beside the user so flags can target by app version, OS
            // and install type as well as by user.
            var context
                = Context.MultiBuilder()
                    .Add(CreateProductContext())
                    .Add(userBuilder.Build())
                    .Build();

            _launchDarklyClient?.Identify(context, TimeSpan.FromSeconds(15));
        }

        private static Context CreateProductContext()
        {
            // Every install uses the same product key, so only the attributes vary between
            // installs.
            return Context.Builder("product-version-key")
                .Kind(ContextKind.Of("product"))
                .Set("product name", AppInfoHelper.Name)
                .Set("appVersion", AppInfoHelper.VersionString)
                .Set("osName", AppInfoHelper.OSVersionString)
                .Set("installed type", AppInfoHelper.InstallTypeString)
                .Build();
        }

        /// <summary>
        /// Determines the feature value to be fetched from LaunchDarkly
        /// The default value is used for the situation where launchDarkly user has not been set
        /// </summary>
        /// <param name="featureKey">The key for the feature to check</param>
        public bool BoolVariation(string featureKey, bool defaultValue = false)
        {
            // Returns defaultValue when the flag cannot be evaluated, such as before the client
            // has flags.
            return _launchDarklyClient.BoolVariation(featureKey, defaultValue);
        }

        #region impl-IDisposable
        public void Dispose()
        {
            _launchDarklyClient.Dispose();
        }
        #endregion
    }
}
