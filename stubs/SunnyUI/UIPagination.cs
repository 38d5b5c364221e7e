// Stand-in for SunnyUI (Sunny.UI): the pager, a row of a previous button (b0), the page text and a
// next button (b16), with only the members that DORVOTIA calls. Not SunnyUI's own code.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Sunny.UI
{
    public delegate void UIPageChangedEventHandler(object sender, object pagingSource, int pageIndex, int count);

    public class UIPagination : UIPanel
    {
        private readonly UIButton previousButton = new UIButton();
        private readonly UIButton nextButton = new UIButton();
        private readonly Label pageLabel = new Label();
        private int pageSize = 20;
        private int totalCount;
        private int activePage = 1;

        public UIPagination()
        {
            previousButton.Name = "b0";
            previousButton.Text = "<";
            previousButton.Size = new Size(90, 28);
            previousButton.Click += (sender, e) => ActivePage = activePage - 1;
            pageLabel.Name = "lblPage";
            pageLabel.AutoSize = false;
            pageLabel.Size = new Size(110, 28);
            pageLabel.TextAlign = ContentAlignment.MiddleCenter;
            nextButton.Name = "b16";
            nextButton.Text = ">";
            nextButton.Size = new Size(90, 28);
            nextButton.Click += (sender, e) => ActivePage = activePage + 1;
            Controls.AddRange(new Control[] { previousButton, pageLabel, nextButton });
            UpdatePager();
        }

        /// <summary>Raised on every change of the page.</summary>
        public event UIPageChangedEventHandler PageChanged;

        /// <summary>
        /// These three are only stored in this stub and change nothing drawn, whereas in SunnyUI
        /// they set the selected button's fill, whether buttons take the global style, and which
        /// border sides are drawn.
        /// </summary>
        public Color ButtonFillSelectedColor { get; set; }

        public bool ButtonStyleInherited { get; set; }

        public ToolStripStatusLabelBorderSides RectSides { get; set; }

        public int PageSize
        {
            get { return pageSize; }
            set { pageSize = Math.Max(1, value); UpdatePager(); }
        }

        public int TotalCount
        {
            get { return totalCount; }
            set { totalCount = Math.Max(0, value); UpdatePager(); }
        }

        public int PageCount
        {
            get { return Math.Max(1, (totalCount + pageSize - 1) / pageSize); }
        }

        /// <summary>The page shown (1-based); setting it raises PageChanged.</summary>
        public int ActivePage
        {
            get { return activePage; }
            set
            {
                activePage = Math.Min(Math.Max(value, 1), PageCount);
                UpdatePager();
                PageChanged?.Invoke(this, null, activePage, Math.Min(pageSize, Math.Max(0, totalCount - (activePage - 1) * pageSize)));
            }
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            int left = (Width - previousButton.Width - pageLabel.Width - nextButton.Width) / 2;
            int top = (Height - previousButton.Height) / 2;
            previousButton.Location = new Point(left, top);
            pageLabel.Location = new Point(previousButton.Right, top);
            nextButton.Location = new Point(pageLabel.Right, top);
        }

        private void UpdatePager()
        {
            activePage = Math.Min(activePage, PageCount);
            pageLabel.Text = activePage + " / " + PageCount;
            previousButton.Enabled = activePage > 1;
            nextButton.Enabled = activePage < PageCount;
        }
    }
}
