/*
 * Tests of the Database layer, each run on a new database from TestUtil.NewDatabase. They show
 * that DTU ids are stored padded to 24 hex digits and meter ids to 12, that AddDTU fills in
 * default settings, and that deleting a DTU keeps its meters but moves them to the all-zero DTU
 * id. For meter readings they show that the first value for a meter, time and item is kept, that
 * reading times are listed newest first, and that deletes work by record, by time or all at once.
 */
using System.Collections.Generic;
using System.Linq;
using DTUSystem.Common;
using Xunit;

namespace DTUSystem.Tests
{
    public class DatabaseTests
    {
        [Fact]
        public void ReadItemTree_LoadsGroupsWithTheirItems()
        {
            TestUtil.NewDatabase();
            List<CReadItem> list = Database.GetReadItemList();
            Assert.Equal(new[] { "Energy", "Instantaneous" }, list.Select(i => i.enname));
            CReadItem ep = list[0].Childs[0];
            Assert.Equal("EP+", ep.enname);
            // One data item carries its DL/T 645-1997 pair, its DL/T 645-2007 four bytes and its
            // DL/T 698.45 identifier.
            Assert.Equal(new[] { "90", "10", "00", "01", "00", "00", "0010" }, new[] { ep.di1, ep.di0, ep.d3, ep.d2, ep.d1, ep.d0, ep.DI698 });
            Assert.Equal("XXXXXX.XX", ep.format2007);
            Assert.Equal(1, ep.sjjd);
            Assert.Equal("kWh", ep.units);
            // A group row has no identifier, so di0 is empty.
            Assert.Equal("", list[0].di0);
            Assert.Equal(2, list[1].Childs.Count);
        }

        [Fact]
        public void DTU_AddLoadUpdateAndDeleteMovesItsMeters()
        {
            TestUtil.NewDatabase();
            CDTU dtu = new CDTU { DID = "a1", Comment = "north" };
            Database.AddDTU(dtu);
            CDTU got = Database.GetDTUList().Single();
            Assert.Equal("0000000000000000000000A1", got.DID);
            Assert.Equal("north", got.Comment);
            // Attempts, WaitTimeout and WorkState were never set, so these are the defaults that
            // AddDTU stores.
            Assert.Equal(3, got.Attempts);
            Assert.Equal(8000, got.WaitTimeout);
            Assert.Equal(1, got.WorkState);

            CDTU loaded = new CDTU { DID = "A1" };
            Database.LoadDTU(loaded);
            Assert.Equal("north", loaded.Comment);

            // updated as New & Update gets it: from the loaded list
            got.DID = "B2";
            got.Comment = "south";
            Database.updateDTU(got);
            got = Database.GetDTUList().Single();
            Assert.Equal("0000000000000000000000B2", got.DID);
            Assert.Equal("south", got.Comment);

            Database.AddDTUMeter(new CDTUMeter { MID = "1", DID = got.DID, ProtocolType = 1 });
            Database.DelDTU(got.DID);
            Assert.Empty(Database.GetDTUList());
            // The meter row survives DelDTU, but its DID becomes 24 zeros.
            Assert.Equal(new string('0', 24), Database.GetDTUMeterList().Single().DID);
        }

        [Fact]
        public void Meter_AddUpdateByPositionDelete()
        {
            TestUtil.NewDatabase();
            // With no meters at all the largest id is an empty string.
            Assert.Equal("", Database.getMaxDTUMeterID());
            List<string> types = new List<string>();
            Database.loadDTUMeterTypeList(types);
            Assert.Equal(new[] { "DL/T645-1997", "DL/T645-2007", "DL/T698.45" }, types);

            Database.AddDTUMeter(new CDTUMeter { MID = "123", DID = "1", ProtocolType = 0 });
            Database.AddDTUMeter(new CDTUMeter { MID = "456", DID = "1", ProtocolType = 0 });
            // The largest id comes back padded to 12 digits: "456" gives "000000000456".
            Assert.Equal("000000000456", Database.getMaxDTUMeterID());

            // the SQL names @did where the value is added as @dtu_id: Jet binds by position
            Database.UpdateDTUMeter(new CDTUMeter { MID = "123", DID = "2", ProtocolType = 2 });
            CDTUMeter m = Database.GetDTUMeterList().First();
            Assert.Equal("000000000123", m.MID);
            Assert.Equal("000000000000000000000002", m.DID);
            Assert.Equal(2, m.ProtocolType);
            // SchemID was never set and reads back as 0.
            Assert.Equal(0, m.SchemID);

            Database.DelDTUMeter(m);
            Assert.Equal("000000000456", Database.GetDTUMeterList().Single().MID);
        }

        [Fact]
        public void MeterData_DuplicatesIgnored_HistoryListedAndDeleted()
        {
            TestUtil.NewDatabase();
            foreach (var t in new[] { "2026-01-02 10:00:00", "2026-01-03 10:00:00" })
            {
                foreach (var mid in new[] { "000000000002", "000000000001" })
                {
                    Database.AddDTUMeterData(new CDTUMeterData { MID = mid, ReadDateTime = t, ItemName = "EP+", DataValue = "1.00" });
                    Database.AddDTUMeterData(new CDTUMeterData { MID = mid, ReadDateTime = t, ItemName = "Ua", DataValue = "220" });
                }
            }
            // Meter 000000000001, the later time and EP+ are already stored, so this 9.99 is
            // ignored and the earlier 1.00 stays.
            Database.AddDTUMeterData(new CDTUMeterData { MID = "000000000001", ReadDateTime = "2026-01-03 10:00:00", ItemName = "EP+", DataValue = "9.99" });

            Assert.Equal(new[] { "2026-01-03 10:00:00", "2026-01-02 10:00:00" }, Database.GetHistoryDateTime());
            List<CDTUMeterData> list = Database.GetDTUMeterDataList("2026-01-03 10:00:00");
            // Four rows: two meters, each with EP+ and Ua, at that time.
            Assert.Equal(4, list.Count);
            // Meter ...01 comes first although ...02 was added before it.
            Assert.Equal("000000000001", list[0].MID);
            Assert.Equal("1.00", list.Single(d => d.MID == "000000000001" && d.ItemName == "EP+").DataValue);

            // Deleting list[0] removes both of that meter's rows at that time, so 4 rows become 2.
            Database.DeleteDTUMeterData(list[0]);
            Assert.Equal(2, Database.GetDTUMeterDataList("2026-01-03 10:00:00").Count);
            // Deleting by time removes that reading time from the history, and the call with no
            // argument clears all readings.
            Database.DeleteDTUMeterData("2026-01-03 10:00:00");
            Assert.Equal(new[] { "2026-01-02 10:00:00" }, Database.GetHistoryDateTime());
            Database.DeleteDTUMeterData();
            Assert.Empty(Database.GetHistoryDateTime());
        }
    }
}
