/*
 * Holds the plate details of one sheet and, when built, loads its label names through a
 * WorkinglistManager using the work index and label cycle name. Most values are fixed at
 * construction; repeat times, station and panel state can be changed afterwards.
 */
using System.Collections.Generic;

namespace Calleno.IPlugins
{
    public class SheetInfo
    {
        /// <summary>
        /// Each SheetInfo creates its own manager, and only the constructor uses it.
        /// </summary>
        private WorkinglistManager m_manager = new WorkinglistManager();

        private string m_PlateID;
        private string m_LabelCycName;
        private string m_Color;
        private string m_Thickness;
        private string m_LargeImage;
        private int m_Station;
        private string m_PanelState;
        private int m_nPanelRepeatTimes;
        private string m_szWorkIndex;

        public string PlateID { get { return m_PlateID; } }
        public string LabelName { get { return m_LabelCycName; } }
        public string Color { get { return m_Color; } }
        public string Thickness { get { return m_Thickness; } }
        public string LargeImage { get { return m_LargeImage; } }
        /// <summary>
        /// This empty list is replaced in the constructor by the list that the manager loads.
        /// </summary>
        private List<string> m_LabelNameList = new List<string>();

        public List<string> LabelNameList { get { return m_LabelNameList; } }
        public int nPanelRepeatTimes
        {
            get { return m_nPanelRepeatTimes; }
            set { m_nPanelRepeatTimes = value; }
        }
        public int Station
        {
            get { return m_Station; }
            set { m_Station = value; }
        }

        public string PanelState
        {
            get { return m_PanelState; }
            set { m_PanelState = value; }
        }

        public string WorkIndex { get { return m_szWorkIndex; } }


        public SheetInfo(
            string ncName,
            string LabelCycName,
            string PanelLargeImage,
            string PanelColor,
            string PanelThickness,
            int nRepeatTimes,
            int PanelStation,
            string PanelStateFlag,
            string WorkIndex)
        {
            // The NC name is what PlateID returns.
            m_PlateID = ncName;
            m_LabelCycName = LabelCycName;
            m_LargeImage = PanelLargeImage;
            m_Color = PanelColor;
            m_Thickness = PanelThickness;
            m_Station = PanelStation;
            m_nPanelRepeatTimes = nRepeatTimes;
            m_szWorkIndex = WorkIndex;
            m_PanelState = PanelStateFlag;
            // The loaded result replaces the list, so LabelNameList returns exactly what the
            // manager gives back for this work index and cycle name.
            m_LabelNameList = m_manager.LaodLabelInfoFromCycFile(
                WorkIndex, LabelCycName);
        }
    }
}
