/*
 * Declares the contract an authentication backend implements, along with the result codes,
 * login-requirement flags, and the user, role and token shapes it works with.
 * IAuthenticationProvider covers user and role management, password and two-factor flows, token
 * login, IP bans and WebAuthn credentials. Most of its operations are asynchronous and report
 * their outcome through ActionResult or AuthenticationResponse. Boolean Supports* properties sit
 * beside the password-change, user-disable, token-injection and two-factor groups. The file holds
 * only types and no implementation.
 */
using m.Http;
using ModuleShared;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace GSMyAdmin.Authentication
{
    /// <summary>
    /// Failure is 0, so an unset result reads as Failure. Codes are grouped with gaps, for example
    /// the two-factor states 40–50 and the passthru states 100–110.
    /// </summary>
    public enum AuthenticationResult
    {
        Failure = 0,
        TokenRejected = 1,
        FullLoginRequired = 2,
        NoInstanceAccess = 5,
        InstanceSuspended = 6,
        Success = 10,
        PasswordChangeRequired = 20,
        AccountDisabled = 25,
        Ignored = 30,
        TwoFactorChallenge = 40,
        TwoFactorSetupRequired = 45,
        TwoFactorFailed = 50,
        PassthruDisabled = 100,
        PassthruRejected = 110,
        LoginServerUnavailable = 500,
    }

    /// <summary>
    /// Each requirement is its own bit, so one value can combine several: Username|Password = 3,
    /// and adding TOTP gives 7. None is 0.
    /// </summary>
    [Flags]
    public enum AuthenticationRequirement
    {
        None = 0,
        Username = 1 << 0,
        Password = 1 << 1,
        TOTP = 1 << 2,
        Passkeys = 1 << 3,
    }

    public interface IAuthenticationProvider
    {
        Task<UserInfo> GetUserInfo(string Name);

        Task<IEnumerable<UserInfo>> GetUsers();

        Task<IEnumerable<AuthRoleSummary>> GetRoles();

        Task<AuthRoleSummary> GetRole(Guid RoleId);

        /// <summary>
        /// This overload takes the HTTP request together with password and token; the overload
        /// below takes only a username and a token.
        /// </summary>
        Task<AuthenticationResponse> Authenticate(IHttpRequest Request, string Username, string Password, string Token, bool TokenRequested);

        Task<AuthenticationResponse> Authenticate(string Username, string Token);

        /// <summary>
        /// Every parameter after Username is optional, and the null defaults for Expires, IP
        /// addresses and InstanceId pass through as absent values.
        /// </summary>
        Task<string> InjectToken(string Username, string Description = "", DateTime? Expires = null, IPAddress IPAddress = null, IPAddress RequestedByIP = null, bool DeleteImmediately = false, Guid? InstanceId = null);

        Task<ModuleShared.ActionResult> ChangePassword(string Username, string OldPassword, string NewPassword, string TwoFactorPIN);

        Task<ActionResult<Guid>> CreateUser(string Username, string Password);

        /// <summary>
        /// InstanceId is nullable, so null is a distinct value the caller can pass.
        /// </summary>
        Task<ActionResult> SetUserInstance(Guid UserId, Guid? InstanceId);

        Task<ModuleShared.ActionResult> DeleteUser(string Username);

        Task<ModuleShared.ActionResult> DeleteInstanceUsers(Guid InstanceId);

        Task<ModuleShared.ActionResult> SetPassword(string Username, string NewPassword);

        bool SupportsPasswordChange { get; }

        bool SupportsUserDisable { get; }

        bool SupportsTokenInjection { get; }

        Task<ModuleShared.ActionResult> SetUserDisabled(string Username, bool State);

        Task<ModuleShared.ActionResult> UpdateUser(string Username, string EmailAddress, bool Disabled, bool PasswordExpires, bool CannotChangePassword, bool MustChangePassword);

        Task<ModuleShared.ActionResult> UpdateAccountInfo(string Username, string EmailAddress, string TwoFactorPIN);

        void Init(IFeatureManager features = null);

        Task<ActionResult<Guid>> CreateRole(string name, bool asCommonRole = false);

        Task<ActionResult> DeleteRole(Guid roleId);

        Task<ActionResult> RenameRole(Guid roleId, string newName);

        Task<ActionResult> AddMember(Guid roleId, Guid userId);

        Task<ActionResult> RemoveMember(Guid roleId, Guid userId);

        /// <summary>
        /// set is a nullable bool, so true, false and null are three distinct inputs.
        /// </summary>
        Task<ActionResult> UpdateRolePermission(Guid roleId, string permission, bool? set);

        bool SupportsTwoFactor { get; }

        Task<ActionResult<TwoFactorSetupInfo>> SetupTwoFactor(string Username, string Password);

        Task<ActionResult> VerifyTwoFactorSetup(string Username, string PIN);

        Task<ActionResult> DisableTwoFactor(string Username, string Password, string PIN);

        /// <summary>
        /// Same signature as RequiresPermissions.CalculatePermissionState(Enum,
        /// IEnumerable&lt;string&gt;), which returns true for allow, false for deny and null when
        /// no entry matches.
        /// </summary>
        bool? CalculatePermissionState(Enum Node, IEnumerable<string> Nodes);

        Task<ActionResult> CloneRolePermissions(Guid sourceRole, Guid targetRole);

        Task<ActionResult> ChangeRoleInstance(Guid Role, Guid Instance);

        string ProviderName { get; }

        /// <summary>
        /// IsIPBanned, BanIP and ClearBans work together on one ban list per provider: BanIP adds
        /// an address, IsIPBanned queries it, and ClearBans empties it.
        /// </summary>
        bool IsIPBanned(IPAddress IP);
        void BanIP(IPAddress IP);
        void ClearBans();

        ActionResult<string> GetWebauthnChallenge();

        ActionResult<string> GetWebauthnChallengeForUser(IHttpRequest Request, string username);

        ActionResult WebauthnRegister(string attestationObject, string clientDataJSON, string description = "");
        IEnumerable<string> GetWebauthnCredentialIDs(string username);
        IEnumerable<WebauthnCredentialSummary> GetWebauthnCredentialSummaries();
        /// <summary>
        /// Credentials are revoked by an int ID, unlike users and roles, which use Guid IDs.
        /// </summary>
        ActionResult RevokeWebauthnCredential(int ID);

        /// <summary>
        /// Returns a sequence of flag values, so each element can itself combine several
        /// requirement bits.
        /// </summary>
        IEnumerable<AuthenticationRequirement> GetAuthenticationRequirements(string Username);
    }
    
    /// <summary>
    /// No member is 0, so default(HashType) has no name. BCrypt is 1 and TOKENSONLY is 999.
    /// </summary>
    public enum HashType
    {
        BCrypt = 1,
        TOKENSONLY = 999
    }

    /// <summary>
    /// Redeclaring ToString in the interface is satisfied by the public object.ToString that every
    /// class inherits.
    /// </summary>
    public interface ILoginToken
    {
        string TokenHash { get; set; }

        DateTime? Expires { get; set; }

        string IP { get; set; }

        string RequestedByIP { get; set; }

        string UserAgent { get; set; }

        string ToString();
    }

    /// <summary>
    /// Holds members two ways: MemberIDs as a list of Guids, and Members as user objects.
    /// </summary>
    public interface IAuthRole
    {
        string Description { get; set; }

        bool Hidden { get; set; }

        Guid Id { get; set; }

        List<Guid> MemberIDs { get; set; }

        IEnumerable<IAuthUser> Members { get; set; }

        string Name { get; set; }

        List<string> Permissions { get; set; }
        
        string Color { get; set; }

        bool IsCommonRole { get; set; }
    }
    /// <summary>
    /// CanLoginWithToken is the only get-only member; every other property is settable.
    /// </summary>
    public interface IAuthUser
    {
        bool CanLoginWithToken { get; }

        bool CannotChangePassword { get; set; }

        bool Disabled { get; set; }

        string EmailAddress { get; set; }

        HashType HashType { get; set; }

        bool Hidden { get; set; }

        Guid ID { get; set; }

        bool Internal { get; set; }
        List<string> IPWhitelist { get; set; }

        bool IsSuperAdmin { get; set; }

        DateTime LastLogin { get; set; }

        bool LocalLoginOnly { get; set; }

        bool MustChangePassword { get; set; }

        string Name { get; set; }

        bool NoStore { get; set; }

        bool PasswordExpires { get; set; }

        DateTime PasswordExpiryDate { get; set; }

        string PasswordHash { get; set; }

        IEnumerable<IAuthRole> Roles { get; set; }

        string TwoFactorSecret { get; set; }

        bool UseIPWhitelist { get; set; }

        bool UsesTwoFactor { get; set; }

        /// <summary>
        /// With no extra arguments, complexity is enforced and the password lifetime is 90 days.
        /// </summary>
        ActionResult SetPassword(string newPassword, bool enforceComplexity = true, int passwordLifetimeDays = 90);

        bool VerifyPassword(string password);

        /// <summary>
        /// Nullable, so a user may belong to no instance.
        /// </summary>
        Guid? OwnedByInstance { get; set; }

        bool IsLDAPUser { get; set; }

        string AvatarBase64 { get; set; }
    }
}
