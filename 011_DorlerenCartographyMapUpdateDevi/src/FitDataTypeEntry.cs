/*
 * Immutable entry that pairs a FitDataType with a FIT name and a TCX name, all fixed in the
 * constructor; no argument is checked, so nulls are kept.
 */
namespace Dorleren.Cartography.MapUpdate.Device.DataTypes
{
	public class FitDataTypeEntry
	{
		private readonly FitDataType m_fitType;
		private readonly string m_fitName;
		private readonly string m_tcxName;

		public FitDataType FitType
		{
			get { return m_fitType; }
		}

		public string FitName
		{
			get { return m_fitName; }
		}

		public string TcxName
		{
			get { return m_tcxName; }
		}

		public FitDataTypeEntry(FitDataType type, string fitName, string tcxName)
		{
			m_fitType = type;
			m_fitName = fitName;
			m_tcxName = tcxName;
		}
	}
}
