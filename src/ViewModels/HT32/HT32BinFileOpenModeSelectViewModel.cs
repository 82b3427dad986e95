/*
 * Backs a modal dialog that chooses how a bin file is opened, and at which position, for a project
 * picked from ProjectList. It watches its own property changes. Selecting a project sets
 * HasDataRom from that project's data size and resets PositionIndex to 0 when there is no data
 * ROM. TryClose ends the dialog with a true result.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Caliburn.Micro;
using HOPE5000.Model;

namespace HOPE5000.ViewModels.HT32
{
    public class HT32BinFileOpenModeSelectViewModel : Screen
    {
        private int _OpenModeIndex = 1;
        public int OpenModeIndex
        {
            get { return _OpenModeIndex; }
            set
            {
                _OpenModeIndex = value;
                NotifyOfPropertyChange(() => OpenModeIndex);
            }
        }


        private int _PositionIndex = 0;
        public int PositionIndex
        {
            get { return _PositionIndex; }
            set 
            {
                _PositionIndex = value;
                NotifyOfPropertyChange(() => PositionIndex);
            }
        }

        private bool _HasDataRom = false;
        public bool HasDataRom
        {
            get 
            { 
                return _HasDataRom;
            }
            set 
            {
                // Notifies only on an actual change, unlike the other setters in this class.
                if(value != _HasDataRom)
                {
                    _HasDataRom = value;
                    NotifyOfPropertyChange(() => HasDataRom);
                }
            }
        }

        /// <summary>
        /// -1 means no project is selected; the handler ignores any index outside ProjectList.
        /// </summary>
        private int _ProjectSelectIndex = -1;
        public int ProjectSelectIndex
        {
            get { return _ProjectSelectIndex; }
            set 
            {
                _ProjectSelectIndex = value;
                NotifyOfPropertyChange(() => ProjectSelectIndex);
            }
        }

        private List<CheckFileInfoModel> _ProjectList = null;
        public List<CheckFileInfoModel> ProjectList
        {
            get { return _ProjectList; }
            set
            {
                _ProjectList = value;
                NotifyOfPropertyChange(() => ProjectList);
            }
        }


        public HT32BinFileOpenModeSelectViewModel()
        {
            this.PropertyChanged += HT32BinFileOpenModeSelectViewModel_PropertyChanged;
        }

        /// <summary>
        /// Only a change of ProjectSelectIndex triggers a re-evaluation, so replacing ProjectList
        /// alone leaves HasDataRom and PositionIndex as they were. For example, a selected project
        /// with DataSizeByBytes 0 gives HasDataRom false and forces PositionIndex to 0.
        /// </summary>
        void HT32BinFileOpenModeSelectViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ProjectSelectIndex")
            {
                if(ProjectList != null && ProjectSelectIndex >= 0 && ProjectList.Count > ProjectSelectIndex)
                {
                    CheckFileInfoModel model = ProjectList[ProjectSelectIndex];
                    bool isOk = model.Settings.DataSizeByBytes != 0;
                    if (!isOk && PositionIndex != 0)
                    {
                        PositionIndex = 0;
                    }

                    HasDataRom = isOk;
                }
            }
        }

        /// <summary>
        /// Setting DialogResult closes a window shown with ShowDialog; the view must be a Window.
        /// </summary>
        public void TryClose()
        {
            (GetView() as System.Windows.Window).DialogResult = true;
        }
    }
}
