using Xunit;

namespace ZendaTec.Tests;

public class PolicyTests
{
    [Fact]
    public void ScopeFlagBeatsRoleEvenWhenFalse()
    {
        var admin = new UserDto { Role = "admin" };
        Assert.True(PermissionPolicy.Admin(admin, new ScopeDto()));
        Assert.False(PermissionPolicy.Admin(admin, new ScopeDto { CanUseAdminScopeControls = false }));
        Assert.True(PermissionPolicy.Admin(new UserDto { Role = "user" }, new ScopeDto { Capabilities = new ScopeCapabilitiesDto { AdminScopeControls = true } }));
    }
}
