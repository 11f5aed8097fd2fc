/*
 * Five authentication model classes, each declared here with no members.
 */
namespace GSMyAdmin.Authentication
{
    public class UserInfo
    {
    }

    public class AuthenticationResponse
    {
    }

    public class AuthRoleSummary
    {
    }

    public class TwoFactorSetupInfo
    {
    }

    public class WebauthnCredentialSummary
    {
    }
}
