using GarriNia.UI.Core;
using s2industries.ZUGFeRD;
using Xunit;

namespace GarriNia.Tests
{
    public class ValidationTests
    {
        [Theory]
        [InlineData("DE89370400440532013000", false)]
        [InlineData("DE89370400440532013001", true)]   // check digits do not match
        [InlineData("de89370400440532013000", true)]   // lower case
        [InlineData("DE8937040044", true)]             // too short
        [InlineData("", true)]
        public void Iban(string value, bool invalid) => Assert.Equal(invalid, ValidationMethods.IsIBANInvalid(value));

        [Theory]
        [InlineData("DE136469985", false)]
        [InlineData("DE136469984", true)]
        [InlineData("AT136469985", true)]
        public void VatIdentifier(string value, bool invalid) => Assert.Equal(invalid, ValidationMethods.IsVATIdentifierInvalid(value));

        [Theory]
        [InlineData("COBADEFFXXX", false)]
        [InlineData("COBADEF", true)]
        [InlineData("cobadeffxxx", true)]
        public void Bic(string value, bool invalid) => Assert.Equal(invalid, ValidationMethods.IsBICInvalid(value));

        [Theory]
        [InlineData("04011000-1234512345-06", false)]
        [InlineData("04011000-1234512345-07", true)]   // check digits do not match
        [InlineData("04011000-12345", true)]           // no check part
        [InlineData("04011000-45", false)]             // no fine-addressing part
        [InlineData(null, true)]
        public void LeitwegId(string value, bool invalid) => Assert.Equal(invalid, ValidationMethods.IsLeitwegIDInvalid(value));

        [Theory]
        [InlineData("21/815/08150", false)]           // 10 digits
        [InlineData("4093081508152", false)]          // 13 digits, Bundesfinanzamt prefix 40
        [InlineData("7593081508152", true)]           // 13 digits, unknown prefix
        [InlineData("21815081", true)]
        [InlineData("21/815/0815A", true)]
        public void TaxNumber(string value, bool invalid) => Assert.Equal(invalid, ValidationMethods.IsTaxNumberInvalid(value));

        [Theory]
        [InlineData("erika@muster-bau.de", false)]
        [InlineData("erika@localhost", true)]         // host without a dot
        [InlineData("Erika <erika@muster-bau.de>", true)]
        [InlineData("erika.muster-bau.de", true)]
        public void Mail(string value, bool invalid) => Assert.Equal(invalid, ValidationMethods.IsMailAddressInvalid(value));

        [Theory]
        [InlineData(" m² ", QuantityCodes.SquareMetre)]
        [InlineData("Fuder", QuantityCodes.C62)]
        [InlineData(null, QuantityCodes.C62)]
        public void UnitMapperMapsAndFallsBack(string unit, QuantityCodes expected)
            => Assert.Equal(expected, UnitMapper.GetQuantityCode(unit, QuantityCodes.C62));

        [Fact]
        public void VatRateOfACategoryWithoutPercentSign() => Assert.Equal(0m, ViewActions.GetVATRateFromCategory("Steuerfrei"));
    }
}
