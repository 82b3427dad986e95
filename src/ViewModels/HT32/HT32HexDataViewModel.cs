/*
 * Fills a hex view model with the code, data and boot memory images of a 32-bit chip's ROM.
 * UpdateMCUData asks the manager agent for the ROM map and chip info held by the bound file model.
 * It copies start addresses and show flags from the info and lets the base class lay out the rows.
 * It then sets the three byte arrays. Clear drops the model and the arrays.
 */
using System;
using System.Collections.Generic;

using HOPE5000.Core;
using HOPE5000.Utility;
using HOPE5000.Message;
using HOPE5000.Model;
using static HOPE5000.Core.MCU_INFO_32BIT;
using RomDataType = HOPE5000.Core.ManagerType.RomDataType;

using System.Windows.Media;
using System.Windows.Controls;
using Caliburn.Micro;

namespace HOPE5000.ViewModels.HT32
{
    /// <summary>
    /// HT Series chip's Hex Data View, its information contain code, data, boot memory
    /// </summary>
    public class HT32HexDataViewModel : HT32HexDataViewModelBase
    {
        
        /// <summary>
        /// Keeps the file model whose MCU info UpdateMCUData passes to the agent by reference.
        /// </summary>
        public HT32HexDataViewModel(CheckFileInfoModel self)
        {
            this.self = self;
        }
        ~HT32HexDataViewModel() 
        {
            Console.WriteLine("~HT32HexDataViewModel, parent is null= {0}", this.Parent == null);
        }

        private CheckFileInfoModel self;

        /// <summary>
        /// Nulls the arrays through their notifying setters; addresses, show flags and row layout
        /// keep their values.
        /// </summary>
        public void Clear()
        {
            this.self           = null;

            this.Code           = null;
            this.Data           = null;
            this.BootMemory     = null;
        }

        #region ROM Members and Prooerties

        /// <summary>
        /// Starts red; the setter compares brushes by reference and notifies only when a different
        /// brush is assigned.
        /// </summary>
        private Brush _HexDataColor = Brushes.Red;
        public Brush HexDataColor
        {
            get { return _HexDataColor; }
            set
            {
                if(value != this._HexDataColor)
                {
                    this._HexDataColor = value;
                    this.NotifyOfPropertyChange(() => this.HexDataColor);
                }
            }
        }
        #endregion


        #region Methods
        public void UpdateMCUData(bool isUpdateUI = true)
        {
            Dictionary<RomDataType, byte[]> map = null;

            // The agent fills map through its ref argument, and the info reference held by self is
            // passed by ref so the call can replace it.
            object pInfo = IC_Manager_Agent.HandleROMData(ref self.mcuInfoNBit.pInfo, ref map);

            // Any other result, null included, leaves the addresses and show flags as they were
            // before this call.
            if( pInfo != null && pInfo is MCU_Info_32Bit )
            {
                MCU_Info_32Bit infos    = (MCU_Info_32Bit)pInfo;

                this.CodeStartAddress       = infos.DataInfo.ProgramStartAddress;
                this.DataStartAddress       = infos.DataInfo.DataStartAddress;
                this.BootMemoryStartAddress = infos.DataInfo.BootMemoryStartAddress;

                this.IsShowData             = infos.DataInfo.HasData;
                this.IsShowBootMemory       = infos.DataInfo.HasBootMemory;
            }

            // Runs after the flags are set, so the row layout follows this update's flags.
            this.ManageUI();

            // A null map or a missing key yields null, which clears that region's view.
            this.Code       = ShowROM(map, RomDataType.emProgramROM);
            this.Data       = ShowROM(map, RomDataType.emDataROM);
            this.BootMemory = ShowROM(map, RomDataType.emBootMemoryROM);            
        }


        private byte[] ShowROM(Dictionary<RomDataType, byte[]> map, RomDataType key)
        {
            byte[] codeBuffer = null;


            if( map != null &&
                map.ContainsKey(key))
            {
                codeBuffer      = map[key];
            }
            
            return codeBuffer;
        }
       
        #endregion

    }
}
