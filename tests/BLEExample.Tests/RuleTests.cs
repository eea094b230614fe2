/*
 * Checks the form rules of registration, password change and password reset on view models built
 * without their collaborators, and the order in which stored cards come back. The tests call
 * ValidateData or SendEmail directly and read the error texts and flags, so no server or screen is
 * involved. The assembly attribute turns off parallel runs for all test classes. This is needed
 * because Session and these tests set static state such as LocalDatabase.DatabasePath,
 * HttpService.BaseAddress and the fake radio.
 */
using System;
using System.IO;
using System.Linq;
using BLEExample.Data;
using BLEExample.Models;
using BLEExample.ViewModels;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BLEExample.Tests
{
    /// <summary>
    /// The form checks and the storage order that the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void RegisterChecksEveryFieldAtOnce()
        {
            // Null arguments suffice because only validation runs here.
            var vm = new RegisterPageViewModel(null, null);
            // An empty form fails and raises all five error flags at once, not only the first
            // missing field's.
            Assert.False(vm.ValidateData());
            Assert.True(vm.ShowNameTextError && vm.ShowLastNameTextError && vm.ShowEmailTextError && vm.ShowPassTextError && vm.ShowConfirmPassTextError);
            Assert.Equal("Falta el correo", vm.EmailTextError);
            Assert.Equal("Falta la contraseña", vm.PassTextError);
            Assert.Equal("Falta confirmar la contraseña", vm.ConfirmPassTextError);

            // Each remaining rule fails once: "ana@example." has nothing after the dot, "12345"
            // has 5 characters against a minimum of 6, and the confirmation differs; the filled
            // names clear their flags.
            vm.RegisterM = new AppUserModel { Name = "Ana", Lastname = "López", Email = "ana@example.", Password = "12345", ConfirmPassword = "12346" };
            Assert.False(vm.ValidateData());
            Assert.False(vm.ShowNameTextError || vm.ShowLastNameTextError);
            Assert.Equal("Formato de correo incorrecto", vm.EmailTextError);
            Assert.Equal("La contraseña debe ser mayor o igual a 6", vm.PassTextError);
            Assert.Equal("La contraseña no coincide", vm.ConfirmPassTextError);

            // Six characters is enough, and a passing call must also clear the flags the previous
            // call raised.
            vm.RegisterM = new AppUserModel { Name = "Ana", Lastname = "López", Email = "ana@example.com", Password = "123456", ConfirmPassword = "123456" };
            Assert.True(vm.ValidateData());
            Assert.False(vm.ShowEmailTextError || vm.ShowPassTextError || vm.ShowConfirmPassTextError);
        }

        [Fact]
        public void ChangePasswordChecksMissingShortAndMismatch()
        {
            var vm = new ChangePassPageViewModel(null, null);
            Assert.False(vm.ValidateData());
            Assert.Equal("Falta la contraseña", vm.CurrentPasswordTextError);
            Assert.Equal("Falta la contraseña", vm.NewPasswordTextError);
            Assert.Equal("Falta confirmar la contraseña", vm.ConfirmNewPasswordTextError);

            // The current password is held to the same six-character minimum as the new one, and
            // "1234" against "12345" also fails the match.
            vm.ChangePassword = new AppUserModel { Password = "123", NewPassword = "1234", ConfirmPassword = "12345" };
            Assert.False(vm.ValidateData());
            Assert.Equal("La contraseña debe ser mayor o igual a 6", vm.CurrentPasswordTextError);
            Assert.Equal("La contraseña debe ser mayor o igual a 6", vm.NewPasswordTextError);
            Assert.Equal("La contraseña no coincide", vm.ConfirmNewPasswordTextError);

            vm.ChangePassword = new AppUserModel { Password = "123456", NewPassword = "abcdef", ConfirmPassword = "abcdef" };
            Assert.True(vm.ValidateData());
            Assert.False(vm.ShowCurrentPasswordTextError || vm.ShowNewPasswordTextError || vm.ShowConfirmNewPasswordTextError);
        }

        [Fact]
        public void ForgotPasswordTypeErrorCodes()
        {
            // TypeError 2 marks a missing address and 1 a badly formed one.
            var vm = new ForgotPassPageVieModel(null);
            vm.SendEmail();
            Assert.Equal(2, vm.TypeError);

            // Rejected in turn: no @, a domain without a dot, and a one-letter last part, each on
            // a new view model so no earlier error carries over.
            foreach (var bad in new[] { "ana", "ana@localhost", "ana@example.c" })
            {
                vm = new ForgotPassPageVieModel(null) { Email = bad };
                vm.SendEmail();
                Assert.Equal(1, vm.TypeError);
            }

            // An empty address after an earlier error keeps the format error.
            vm.Email = "";
            vm.SendEmail();
            Assert.Equal(1, vm.TypeError);
        }

        [Fact]
        public void StoredCardsComeNewestFirst()
        {
            // A fresh database file keeps cards from other tests out of the order.
            LocalDatabase.DatabasePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db3");
            var cards = new CrdentialManager();
            cards.SaveAllData(new[]
            {
                new CredentialModel { Id = 1, ModifiedDate = new DateTime(2026, 2, 1) },
                new CredentialModel { Id = 2, ModifiedDate = new DateTime(2026, 3, 1) },
                new CredentialModel { Id = 3, ModifiedDate = new DateTime(2026, 1, 1) },
            });
            // Ids 2, 1, 3 follow ModifiedDate from latest to earliest, not the order of saving.
            Assert.Equal(new long[] { 2, 1, 3 }, cards.GetCredentailsData().Select(c => c.Id));
        }
    }
}
