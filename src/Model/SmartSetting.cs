/*
 * Collects smart-programming page ranges, each tagged with an MTP_Data_Type, and renders them as
 * one comma-separated string of type, start and end triples.
 */
using System;
using System.Collections.Generic;
using HOPE5000.Data;

namespace HOPE5000.Model
{
    public class SmartSetting
    {

        public List<SmartSettingRang> settingrangeList;

        /// <summary>
        /// 資料個數
        /// </summary>
        public int Count { get { return settingrangeList.Count; } }

        public SmartSetting()
        {
            settingrangeList = new List<SmartSettingRang>();
        }

        public override string ToString()
        {
            // Sorts the list in place, first by type and then by start page, so calling ToString
            // changes the stored order. For example, (2, 0–3), (1, 5–6), (1, 0–1) renders as
            // "1,0,1,1,5,6,2,0,3". An empty list renders as "".
            settingrangeList.Sort((a, b) =>
            {
                if (a.data_type.CompareTo(b.data_type) != 0)
                    return a.data_type.CompareTo(b.data_type);
                else
                    return a.nStartPage.CompareTo(b.nStartPage);
            });
            string SmartEraseRange = "";
            for (int i = 0; i < settingrangeList.Count; i++)
            {
                if (i == 0)
                    SmartEraseRange = $"{(int)settingrangeList[i].data_type},{settingrangeList[i].nStartPage},{settingrangeList[i].nEndPage}";
                else
                    SmartEraseRange += ("," + $"{(int)settingrangeList[i].data_type},{settingrangeList[i].nStartPage},{settingrangeList[i].nEndPage}");
            }

            return SmartEraseRange;
        }
    }

    public class SmartSettingRang
    {
        public MTP_Data_Type data_type;
        public int nStartPage;
        public int nEndPage;

    }
}
