using Core;
using HotelBookingEngine;
using System;
using System.Collections.Generic;
using Xunit;

namespace HotelSources.Tests
{
    public class BoardBasisTests
    {
        [Theory]
        [InlineData("Breakfast Continental", "BB")]
        [InlineData("ul", "AI")]
        [InlineData("Self Catering", "SELF CATERING")]
        public void MapsBoardNamesAndCodesToMasterCodes(string board, string masterCode)
        {
            // Each case pairs an input with its expected master code; the last case expects a name
            // with no master code to come back upper-cased.
            Assert.Equal(masterCode, MapHotelBoardBasis.GetMappedBoardBasis(board));
        }

        [Fact]
        public void OnlyTheFiveMasterCodesAreMaster()
        {
            Assert.True(MapHotelBoardBasis.IsMasterBoardBasis("HB"));
            Assert.False(MapHotelBoardBasis.IsMasterBoardBasis("SELF CATERING"));
        }
    }

    public class CancelPolicyTests
    {
        [Fact]
        public void PenaltyGetsItsWindowAndOneLineOfPolicyText()
        {
            List<CancelPenaltyType> penalties = new List<CancelPenaltyType>();
            CancelPenaltyType penalty = new CancelPenaltyType { AmountPercent = new AmountPercentType { Percent = 50 } };
            // getCancelPolicyDeadLine writes the window onto the penalty object itself and adds
            // that same object to the list, so Assert.Same holds. The text then reads "P% charge
            // from start to end" with yyyy-MM-dd dates.
            CancelPolicy.getCancelPolicyDeadLine(ref penalty, new Agent(), new DateTime(2026, 12, 1), new DateTime(2026, 12, 5), "trace", "HotelsPro", ref penalties);

            Assert.Same(penalty, Assert.Single(penalties));
            Assert.Equal(new DateTime(2026, 12, 1), penalty.Start);
            Assert.Equal(new DateTime(2026, 12, 5), penalty.End);
            Assert.Equal("50% charge from 2026-12-01 to 2026-12-05", CancelPolicy.getCnxPolicy(penalties.ToArray()));
        }

        [Fact]
        public void NoPenaltiesGiveNoPolicyText()
        {
            // The null guard in getCnxPolicy gives empty text.
            Assert.Equal(string.Empty, CancelPolicy.getCnxPolicy(null));
        }
    }

    public class CredentialsTests
    {
        [Fact]
        public void TakesTheMappingOfTheSupplierWithTheActiveFlag()
        {
            List<AgentSupplierMapping> mappings = new List<AgentSupplierMapping>
            {
                new AgentSupplierMapping { SupplierCode = "HB", UserName = "other", IsActive = true },
                new AgentSupplierMapping { SupplierCode = "PRO", UserName = "old", IsActive = false },
                new AgentSupplierMapping { SupplierCode = "PRO", UserName = "agent", Password = "secret", Currency = "EUR", IsActive = true }
            };
            string userName = "", password = "", currency = "";

            // Both "PRO" mappings differ only in IsActive, so asking for true must skip the
            // inactive one listed first. The "HB" mapping is skipped by its supplier code.
            Assert.True(Credentials.getCredentials(mappings, ref userName, ref password, ref currency, "trace", "PRO", true));
            Assert.Equal(("agent", "secret", "EUR"), (userName, password, currency));
        }

        [Fact]
        public void NoMappingWithThatFlagIsNotFound()
        {
            List<AgentSupplierMapping> mappings = new List<AgentSupplierMapping> { new AgentSupplierMapping { SupplierCode = "PRO", UserName = "old", IsActive = false } };
            string userName = "", password = "", currency = "";

            // On a miss, getCredentials returns before writing anything, so the ref strings keep
            // their starting values.
            Assert.False(Credentials.getCredentials(mappings, ref userName, ref password, ref currency, "trace", "PRO", true));
            Assert.Equal("", userName);
        }
    }

    public class AuditStoreTests
    {
        [Fact]
        public void SavedFileIsFoundAndFetchedAgain()
        {
            // A new Guid in the name keeps files from earlier runs from being found.
            string name = "Tests/RS_" + Guid.NewGuid();
            Audit.SaveXml(name, "{\"results\":[]}", "json");
            // The same name is saved twice; the test expects the save with an empty extension to
            // be fetched back as "xml".
            Audit.SaveXml(name, "<HotelRoomRS />", "");

            Assert.True(Audit.IsExist(name, "json"));
            Assert.Equal("{\"results\":[]}", Audit.FetchHotelXml(name, "json"));
            Assert.Equal("<HotelRoomRS />", Audit.FetchHotelXml(name, "xml"));
        }

        [Fact]
        public void MissingFileIsNotFoundAndFetchesEmpty()
        {
            string name = "Tests/RS_" + Guid.NewGuid();

            Assert.False(Audit.IsExist(name, "json"));
            // A missing file fetches as an empty string rather than throwing.
            Assert.Equal(string.Empty, Audit.FetchHotelXml(name, "json"));
        }
    }
}
