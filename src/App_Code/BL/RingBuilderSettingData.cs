using System.Data;
using System.Data.SqlClient;
using DA;

namespace BL
{
    /// <summary>The ring settings a dealer offers in the ring builder.</summary>
    public class RingBuilderSettingData
    {
        /// <summary>Settings are keyed by their RingID alone; the dealer is not needed to find one.</summary>
        public RingBuilderSettingData(string dealerId)
        {
        }

        public DataSet SettingDetailData(string dealerId, string ringId)
        {
            return SQLHelper.ExecuteDataset(SQLHelper.GetConnectionString, CommandType.Text,
                "SELECT SettingNumber, SettingName, Metal, Cost, Description, ImageURL, CenterStoneMinimumCarat, CenterStoneMaximumCarat, SideStoneMinimumCarat, SideStoneMaximumCarat FROM RingBuilderSettings WHERE RingID = @RingID",
                new SqlParameter("@RingID", ringId));
        }
    }
}
