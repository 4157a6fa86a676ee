using CalvaTro.UI;
using System.Drawing;

namespace CalvaTro.Data {
    /// <summary>
    /// It provides the ID, ParentID, Caption and Icon for a page
    /// </summary>
    internal class BasicPageData {        
        /// <summary>
        /// Page identifier; other pages refer to it through their ParentID.
        /// </summary>
        public string ID;
        public string ParentID;
        public string Caption;
        public Icon Icon;
    }
}
