/*
 * Holds the state of one page button: visibility, selection, header, tip, width and a section
 * index, each raising Caliburn change notification when set so bound views refresh; the page range
 * and the Syvadex data section are plain fields that notify nothing.
 */
using Caliburn.Micro;
using Syvadex.Controls;

namespace HOPE5000.Model
{
    /// <summary>
    /// 頁模型
    /// </summary>
    public class PageModel: PropertyChangedBase
    {
        private bool _IsVisibility = true;
        /// <summary>
        /// 按鈕是否可見
        /// </summary>
        public bool IsVisibility
        {
            get { return _IsVisibility; }
            set { _IsVisibility = value; 
            NotifyOfPropertyChange(()=> IsVisibility);
            }
        }
        
        private int _SectionIdex;

        public int SectionIdex
        {
            get { return _SectionIdex; }
            set { _SectionIdex = value;
            NotifyOfPropertyChange(()=>SectionIdex);
            }
        }


        private bool _IsSelected;

        public bool IsSelected
        {
            get { return _IsSelected; }
            set { _IsSelected = value;
            NotifyOfPropertyChange(()=> IsSelected);
            }
        }

        private string _Header;

        public string Header
        {
            get { return _Header; }
            set { _Header = value; 
            NotifyOfPropertyChange(()=> Header);
            }
        }


        private string _Tip;

        public string Tip
        {
            get { return _Tip; }
            set { _Tip = value;
            NotifyOfPropertyChange(()=> Tip);
            }
        }

        /// <summary>
        /// Buttons are 45 wide until BtnWidth is set.
        /// </summary>
        private int _BtnWidth = 45;

        public int BtnWidth
        {
            get { return _BtnWidth; }
            set { _BtnWidth = value;
            NotifyOfPropertyChange(()=> BtnWidth);
            }
        }

        
        public int nStartPage = 0;
        public int nEndPage = 0;
        /// <summary>
        /// Written in full because inside HOPE5000.Model the bare name DataSection would resolve to
        /// HOPE5000.Model.DataSection, not the Syvadex type.
        /// </summary>
        public Syvadex.Controls.DataSection _NewDataSection;
    }
}
