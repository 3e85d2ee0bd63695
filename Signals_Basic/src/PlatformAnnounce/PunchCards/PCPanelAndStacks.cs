/*
 * Moves punch cards between a main stack, a spare stack and a card panel tied to an announce
 * system. Buttons pass the current card between the stacks, insert it into the panel, or return
 * the panel's card to the main stack, and after each move CheckButtonEnables recomputes which
 * buttons apply from the stack counts and the announce system's CardInserted and ReadingButton
 * flags. Connect must run after the panel's AnnounceSystem is set, since it subscribes to that
 * system's events; Disconnect removes those handlers and unloads the panel and both stacks. Menu
 * items named right act on mainStack and those named left on spareStack.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RenviRen.Gameplay.PunchCards;
using RenviRen.GamePlay.AnnounceSystems;

namespace Signals_Basic.PlatformAnnounce.PunchCards
{
    public partial class PCPanelAndStacks : UserControl
    {
        public PCPanelAndStacks()
        {
            this.AutoScaleMode = AutoScaleMode.None;
            InitializeComponent();
            // The designer leaves the panel's AnnounceSystem null, so this first check disables
            // all five card buttons.
            CheckButtonEnables();

            this.MouseWheel += new MouseEventHandler(PCPanelAndStacks_MouseWheel);
        }

        void PCPanelAndStacks_MouseWheel(object sender, MouseEventArgs e)
        {
        }

        public void Connect()
        {
            // A read-button change re-runs the enable check, and an illumination change is passed
            // on to the panel.
            this.punchCardPanel1.AnnounceSystem.readButtonChanged += new ReadButtonChanged(AnnounceSystem_readButtonChanged);
            this.punchCardPanel1.AnnounceSystem.buttonIllumination += new ButtonIlluminationChanged(AnnounceSystem_buttonIllumination);
        }

        public void Disconnect()
        {
            this.punchCardPanel1.Unload();

            // Removal with a new delegate works because delegates compare equal when they share
            // target and method.
            this.punchCardPanel1.AnnounceSystem.readButtonChanged -= new ReadButtonChanged(AnnounceSystem_readButtonChanged);
            this.punchCardPanel1.AnnounceSystem.buttonIllumination -= new ButtonIlluminationChanged(AnnounceSystem_buttonIllumination);

            this.mainStack.Unload();
            this.spareStack.Unload();
        }

        /// <summary>
        /// With no announce system, or while ReadingButton is true, all five buttons are off.
        /// Otherwise a move button needs its source stack non-empty, and the matching insert button
        /// also needs no card inserted. Remove is on exactly when a card is inserted, since
        /// ReadingButton is already false in that branch. Example: main holds 3, spare 0, card
        /// inserted: moveLeft and remove on, the other three off.
        /// </summary>
        public void CheckButtonEnables()
        {
            if (this.punchCardPanel1.AnnounceSystem != null)
            {
                if (this.punchCardPanel1.AnnounceSystem.ReadingButton == false)
                {
                    if (mainStack.Count > 0)
                    {
                        moveLeft.Enabled = true;

                        if (this.punchCardPanel1.AnnounceSystem.CardInserted == false)
                        {
                            insertCardFromMain.Enabled = true;
                        }
                        else
                        {
                            insertCardFromMain.Enabled = false;
                        }
                    }
                    else
                    {
                        moveLeft.Enabled = false;
                        insertCardFromMain.Enabled = false;
                    }

                    if (spareStack.Count > 0)
                    {
                        moveRight.Enabled = true;

                        if (this.punchCardPanel1.AnnounceSystem.CardInserted == false)
                        {
                            insertCardFromSpare.Enabled = true;
                        }
                        else
                        {
                            insertCardFromSpare.Enabled = false;
                        }
                    }
                    else
                    {
                        moveRight.Enabled = false;
                        insertCardFromSpare.Enabled = false;
                    }

                    if (this.punchCardPanel1.AnnounceSystem.CardInserted == true && this.punchCardPanel1.AnnounceSystem.ReadingButton == true)
                    {
                        this.removeCardButton.Enabled = false;
                    }
                    else if (this.punchCardPanel1.AnnounceSystem.CardInserted == true && this.punchCardPanel1.AnnounceSystem.ReadingButton == false)
                    {
                        this.removeCardButton.Enabled = true;
                    }
                    else
                    {
                        this.removeCardButton.Enabled = false;
                    }
                }
                else
                {
                    this.removeCardButton.Enabled = false;
                    moveRight.Enabled = false;
                    moveLeft.Enabled = false;
                    insertCardFromSpare.Enabled = false;
                    insertCardFromMain.Enabled = false;
                }
            }
            else
            {
                this.removeCardButton.Enabled = false;
                moveRight.Enabled = false;
                moveLeft.Enabled = false;
                insertCardFromSpare.Enabled = false;
                insertCardFromMain.Enabled = false;
            }
        }

        void AnnounceSystem_readButtonChanged()
        {
            CheckButtonEnables();
        }

        void AnnounceSystem_buttonIllumination()
        {
            punchCardPanel1.CheckButtonIllumination();
        }

        private void moveLeft_Click(object sender, EventArgs e)
        {
            if (this.mainStack.Count > 0)
            {
                // The main stack's current card goes onto the spare stack, then the main stack
                // steps forward to its next card.
                this.spareStack.InsertCard(this.mainStack.RemoveCard());
                this.mainStack.BrowseCards(PunchCardSet.BrowseDirection.Forward);

                this.CheckButtonEnables();
            }
        }

        private void moveRight_Click(object sender, EventArgs e)
        {
            if (this.spareStack.Count > 0)
            {
                // The main stack steps backward before the spare card is inserted, the opposite of
                // the forward step moveLeft_Click makes after removing.
                this.mainStack.BrowseCards(PunchCardSet.BrowseDirection.Backward);
                this.mainStack.InsertCard(this.spareStack.RemoveCard());

                this.CheckButtonEnables();
            }
        }

        /// <summary>
        /// There is no count check here; the button is only enabled while main holds a card and the
        /// panel is empty.
        /// </summary>
        private void insertCardFromMain_Click(object sender, EventArgs e)
        {
            PunchCard card = this.mainStack.RemoveCard();
            this.punchCardPanel1.InsertCard(card);

            this.mainStack.BrowseCards(PunchCardSet.BrowseDirection.Forward);

            this.CheckButtonEnables();
        }

        private void insertCardFromSpare_Click(object sender, EventArgs e)
        {
            // Unlike the main stack, the spare stack is not browsed after its card is taken.
            PunchCard card = this.spareStack.RemoveCard();
            this.punchCardPanel1.InsertCard(card);

            this.CheckButtonEnables();
        }

        private void removeCardButton_Click(object sender, EventArgs e)
        {
            // The returned card is inserted between a backward and a forward step of the main
            // stack.
            this.mainStack.BrowseCards(PunchCardSet.BrowseDirection.Backward);
            this.mainStack.InsertCard(this.punchCardPanel1.RemoveCard());
            this.mainStack.BrowseCards(PunchCardSet.BrowseDirection.Forward);

            this.CheckButtonEnables();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Opens the options menu at the button's top-left corner.
            this.cardOptionsMenu.Show(cardOptionsButton, 0, 0);
        }

        private void cancelToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.cardOptionsMenu.Hide();
        }

        private void viewRightCardToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowCurrentCard(this.mainStack);
        }

        private void viewLeftCardToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowCurrentCard(this.spareStack);
        }

        private void disableExpertOptionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Signals_Basic.Properties.Settings.Default.CTAExpert = false;
        }

        /// <summary>
        /// Shows a large image of the current punchcard, centred on the screen.
        /// </summary>
        private void ShowCurrentCard(PunchCardSet cards)
        {
            Bitmap image = cards.GetCurrentCard().Render(PunchCard.RenderType.Full);

            using (CardViewerForm cardView = new CardViewerForm(image, punchCardPanel1.simulation.Loc))
            {
                Screen parent = Screen.FromControl(this);
                cardView.Location = new Point(parent.Bounds.Left + (parent.Bounds.Width - cardView.Width) / 2, parent.Bounds.Top + (parent.Bounds.Height - cardView.Height) / 2);
                cardView.ShowDialog();
            }
        }

        private void cardOptionsMenu_Opening(object sender, CancelEventArgs e)
        {
            // Viewing needs at least one card and sorting at least two.
            viewRightCardToolStripMenuItem.Enabled = (mainStack.Count > 0);
            viewLeftCardToolStripMenuItem.Enabled = (spareStack.Count > 0);
            sortLeftCardsToolStripMenuItem.Enabled = (spareStack.Count > 1);
            sortRightCardsToolStripMenuItem.Enabled = (mainStack.Count > 1);
            resetAllPanicToolStripMenuItem.Enabled = true;

            // The expert item is only usable while that setting is on, as its handler only turns
            // it off.
            disableExpertOptionToolStripMenuItem.Enabled = (Signals_Basic.Properties.Settings.Default.CTAExpert == true);
        }

        private void resetAllPanicToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Every spare card joins the main stack, which is then sorted against the simulation
            // timer's current time.
            this.mainStack.AddRange(this.spareStack.RemoveAll());
            this.mainStack.Sort(this.punchCardPanel1.AnnounceSystem.simulation.timer.Now);

            this.CheckButtonEnables();
        }

        private void sortLeftCardsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Sorting a stack may change its count-independent state, so the enables are refreshed
            // afterwards.
            this.spareStack.Sort(this.punchCardPanel1.AnnounceSystem.simulation.timer.Now);

            this.CheckButtonEnables();
        }

        private void sortRightCardsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.mainStack.Sort(this.punchCardPanel1.AnnounceSystem.simulation.timer.Now);
            
            this.CheckButtonEnables();
        }
    }
}
