/*
 * Wraps rules-engine item sets and their benefits as change-notifying objects, plus a sortable
 * name record. An ItemSet keeps a workspace and an element pointer, and reads name, description,
 * tier and owned-piece count from the workspace on each access. Its benefit list is built on the
 * first read of Benefits, and Update then pushes the current piece count into each loaded benefit
 * so that its Qualifies flag is raised again. SetItemName orders entries by Name.
 */
using System;

namespace RulesEngineCommon {
    // #####################################################################
    public class ItemSet : System.ComponentModel.INotifyPropertyChanged
    {
        private unsafe D20RulesEngine.RulesElement* set;
        private D20RulesEngine.D20Workspace ws;
        private System.Collections.Generic.List<ItemSetBenefit> _benefits;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name) {
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }

        public unsafe ItemSet(D20RulesEngine.D20Workspace _ws, D20RulesEngine.RulesElement* _set) {
            set = _set;
            ws = _ws;
            Update();
        }
        /// <summary>
        /// Looks the set up by id in the workspace before Update, so every later property read goes
        /// through the found element.
        /// </summary>
        public unsafe ItemSet(D20RulesEngine.D20Workspace _ws, string id) {
            ws = _ws;
            set = ws.FindRulesElement(id, null);
            Update();
        }

        /// <summary>
        /// Raises the SetCount change even when no benefits are loaded. Until Benefits has been
        /// read, _benefits is null and no piece count is pushed.
        /// </summary>
        public unsafe void Update() {
            OnPropertyChanged("SetCount");
            if (_benefits != null) {
                int pieces = ws.ItemSetCount(set);
                foreach (ItemSetBenefit benefit in _benefits) {
                    benefit.Update(pieces);
                }
            }
        }

        public unsafe string Name
        {
            get { return ws.RulesElementName(set); }
        }
        public unsafe string Description
        {
            get { return ws.RulesElementDescription(set); }
        }
        public unsafe bool IsGroupSet
        {
            // The Tier field is compared to "Group" ignoring case, so "group" and "GROUP" both
            // count; any other value, including an empty one, makes the set tiered.
            get { return string.Equals(ws.RulesElementField(set, "Tier"), "Group", StringComparison.CurrentCultureIgnoreCase); }
        }
        public bool IsTieredSet
        {
            get { return !IsGroupSet; }
        }
        public unsafe string SetCount
        {
            get { return ws.ItemSetCount(set).ToString(); }
            // Only group sets store a value. For tiered sets the assignment is ignored, and the
            // setter raises no change notification itself; Update does.
            set
            {
                if (IsGroupSet)
                {
                    // The count is kept in the workspace as text under the element ID plus " Set
                    // Count", which the getter reads back through ItemSetCount.
                    string key = ws.RulesElementID(this.set) + " Set Count";
                    ws.SetTextString(key, value);
                }
            }
        }
        public unsafe System.Collections.Generic.List<ItemSetBenefit> Benefits
        {
            get
            {
                // Built once, then reused, so later piece-count changes reach these objects only
                // through Update.
                if (_benefits == null)
                {
                    _benefits = new System.Collections.Generic.List<ItemSetBenefit>();
                    int pieces = ws.ItemSetCount(set);
                    string benefitList = ws.RulesElementField(set, "Benefits");
                    // Each comma-separated id becomes one benefit, in field order; a field with no
                    // comma yields a single benefit.
                    foreach (string benefitId in benefitList.Split(','))
                    {
                        D20RulesEngine.RulesElement* benefit = ws.FindRulesElement(benefitId, null);
                        _benefits.Add(new ItemSetBenefit(ws, benefit, pieces));
                    }
                }
                return _benefits;
            }
        }
    }
    // #####################################################################
    public class ItemSetBenefit : System.ComponentModel.INotifyPropertyChanged
    {
        private unsafe D20RulesEngine.RulesElement* elem;
        private D20RulesEngine.D20Workspace ws;
        /// <summary>
        /// The owned-piece count last pushed in by the owning set; Qualifies compares it with
        /// PiecesRequired.
        /// </summary>
        private int ActualPieces;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name) {
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }

        public unsafe ItemSetBenefit(D20RulesEngine.D20Workspace _ws, D20RulesEngine.RulesElement* _benefit, int _pieces) {
            elem = _benefit;
            ws = _ws;
            ActualPieces = _pieces;
            // At construction no handler is attached yet, so this only stores the count.
            Update(_pieces);
        }

        public void Update(int _pieces) {
            ActualPieces = _pieces;
            OnPropertyChanged("Qualifies");
        }

        public unsafe int PiecesRequired
        {
            get
            {
                // A missing or non-numeric Piece Count becomes 0, which makes Qualifies true for
                // any count of zero or more.
                try { return int.Parse(ws.RulesElementField(elem, "Piece Count")); }
                catch { return 0; }
            }
        }
        public bool Qualifies
        {
            // With 3 pieces owned and a Piece Count of 4, this gives false; once Update passes 4,
            // it gives true.
            get { return ActualPieces >= PiecesRequired; }
        }
        public unsafe string Description
        {
            // Prefixes the requirement, giving text such as "2: " followed by the element
            // description.
            get { return PiecesRequired.ToString() + ": " + ws.RulesElementDescription(elem); }
        }
    }
    // #####################################################################
    public class SetItemName : System.IComparable, System.ComponentModel.INotifyPropertyChanged
    {
        private bool _isHouserule;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name) {
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Orders by Name with the string comparison of CompareTo, which depends on the current
        /// culture.
        /// </summary>
        public int CompareTo(object other) {
            return Name.CompareTo((other as SetItemName).Name);
        }

        public string Name { get; set; }
        public bool IsSet { get; set; }
        public bool IsDouble { get; set; }
        public bool IsHouserule
        {
            get { return _isHouserule; }
            set
            {
                // The event fires only on a real change, so setting the same value again notifies
                // nobody.
                if (_isHouserule != value)
                {
                    _isHouserule = value;
                    OnPropertyChanged("IsHouserule");
                }
            }
        }
        /// <summary>
        /// Same as the four-argument form with IsDouble false.
        /// </summary>
        public SetItemName(string name, bool isset, bool ishouse) {
            Name = name;
            IsSet = isset;
            IsHouserule = ishouse;
            IsDouble = false;
        }
        public SetItemName(string name, bool isset, bool ishouse, bool isdouble) {
            Name = name;
            IsSet = isset;
            IsHouserule = ishouse;
            IsDouble = isdouble;
        }
    }
    // #####################################################################
}
