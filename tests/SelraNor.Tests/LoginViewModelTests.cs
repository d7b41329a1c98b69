/*
 * validateForm passes only when both UserName and Password are non-empty. An empty password or an
 * unset user name fails.
 */
using SelraNor.ViewModel;
using Xunit;

namespace SelraNor.Tests
{
    public class LoginViewModelTests
    {
        [Fact]
        public void FormNeedsBothUserNameAndPassword()
        {
            Assert.True(new LoginViewModel { UserName = "admin", Password = "123" }.validateForm());
            Assert.False(new LoginViewModel { UserName = "admin", Password = "" }.validateForm());
            Assert.False(new LoginViewModel { Password = "123" }.validateForm());
        }
    }
}
