using PrivoDor.BusinessLogic.PinMangement;
using PrivoDor.Core.Models;
using PrivoDor.Core.Utilities;
using Xunit;

namespace PrivoDor.Tests
{
    public class PinValidationTests
    {
        [Theory]
        [InlineData("2580", "2580", PinValidationStatus.ValidPin)]
        [InlineData("258", "258", PinValidationStatus.PinLengthInvalid)]
        [InlineData("25a0", "25a0", PinValidationStatus.PinNotNumeric)]
        [InlineData("2580", "2581", PinValidationStatus.PinsDontMatch)]
        [InlineData("3456", "3456", PinValidationStatus.PinConsecutive)]
        [InlineData("6543", "6543", PinValidationStatus.PinReverseConsecutive)]
        [InlineData("7777", "7777", PinValidationStatus.PinRepeating)]
        [InlineData("25802580258", "25802580258", PinValidationStatus.PinLengthIsLong)]
        public void ValidatePinsAppliesEachRule(string pin, string confirmPin, PinValidationStatus expected)
        {
            Assert.Equal(expected, new PinValidation().ValidatePins(pin, confirmPin, 4));
        }

        [Fact]
        public void ChangePinChecksTheNewPinOnly()
        {
            PinValidation validation = new PinValidation();

            Assert.Equal(PinValidationStatus.ValidPin, validation.ValidateChangePin("1234", "2580", "2580", 4));
            Assert.Equal(PinValidationStatus.PinConsecutive, validation.ValidateChangePin("2580", "1234", "1234", 4));
        }

        [Fact]
        public void CreatePinSubmitStaysOffWhenConfirmIsShorterThanNewPin()
        {
            PinManagementModel model = new PinManagementModel();
            model.NewPIN = "258025".StringToSecureString();
            model.ConfirmPIN = "25802".StringToSecureString();

            Assert.False(model.IsCreatePinSubmitButtonEnable);
        }

        [Fact]
        public void ChangePinSubmitStaysOffWhenConfirmIsShorterThanNewPin()
        {
            PinManagementModel model = new PinManagementModel();
            model.OldPIN = "1357".StringToSecureString();
            model.ChangeNewPIN = "258025".StringToSecureString();
            model.ChangeConfirmPIN = "25802".StringToSecureString();

            Assert.False(model.IsChangePinSubmitButtonEnable);
        }

        [Fact]
        public void EditingTheOldPinKeepsTheConfirmMismatchTooltip()
        {
            PinManagementModel model = new PinManagementModel();
            model.ChangeNewPIN = "2580".StringToSecureString();
            model.ChangeConfirmPIN = "2581".StringToSecureString();
            model.OldPIN = "1357".StringToSecureString();

            Assert.True(model.IsConfirmPinErrorToolTipEnabled);
        }

        [Fact]
        public void PinLocksOnTheFourthFailure()
        {
            PinSettings settings = new PinSettings();

            Assert.False(settings.IsPinLocked(3));
            Assert.True(settings.IsPinLocked(4));
        }
    }
}
