/*
 * Adds two commands to a water toolbar in Topobase, shown only when the document lists data model
 * code "2.5.2": one empties the hydraulic network and the other builds it from the water topology.
 * Each handler asks for confirmation, then runs a fixed sequence of feature-class deletes, feature
 * inserts and SQL updates over the document connection. After each stage it advances a shared
 * progress form through hlpProgressPerformStep. The build fills a link only where it is still
 * null, so it adds to an existing network, while the delete first clears every link column the
 * build fills, so the next build starts over. Each handler catches its own exceptions and shows
 * them in message boxes.
 */
using System;
using System.Text;
using Topobase.Data;
using Topobase.Forms;

using Topobase.Data.Doc;
using Topobase.Data.Doc.Topologies;

using Topobase.Forms.Events;
using System.Windows.Forms;
using System.Globalization;

namespace Evneno.CountryKit.Water
{
    /// <summary>
    /// The host creates this plug-in for a document; its overrides and the two click handlers reach
    /// the open document through the inherited Document property.
    /// </summary>
    public class DocumentPlugIn : Topobase.Forms.DocumentPlugIn
    {
        /// <summary>
        /// The button objects are created with the instance, so OnInitToolBars can add these same
        /// objects to the toolbar and attach the click handlers to them.
        /// </summary>
        public Topobase.Forms.ToolBarButton m_ckTBarBtHydraulicDelete = new Topobase.Forms.ToolBarButton();
        public Topobase.Forms.ToolBarButton m_ckTBarBtHydraulicPopulate = new Topobase.Forms.ToolBarButton();

        public DocumentPlugIn()
        {

        }

        /// <summary>
        /// Defers entirely to the base class, so the plug-in is available under exactly the
        /// condition the base plug-in applies.
        /// </summary>
        public override bool LicenseAvailable()
        {
            return base.LicenseAvailable();
        }
        /// <summary>
        /// Runs while the host builds toolbars and adds the two hydraulic buttons only for
        /// documents that carry the expected data model code; for any other document the toolbars
        /// are left untouched.
        /// </summary>
        public override void OnInitToolBars(object sender, ToolBarsEventArgs e)
        {
            try
            {
                //
                // Verify if the document has a related DM
                //
                bool hasDM = false;
                foreach (object DMCode in Document.DMCodes)
                {
                    // Codes are compared as trimmed strings, so a code stored with surrounding
                    // spaces still matches, and the first match ends the scan.
                    if (DMCode.ToString().Trim() == "2.5.2")
                    {
                        hasDM = true;
                        break;
                    }
                }
                if (!hasDM)
                {
                    // Returning before any button is added means documents without this data model
                    // never show the hydraulic commands.
                    return;
                }
                // Both buttons go onto the one toolbar looked up here by its caption, and their
                // texts are read from CMessage by key.
                Topobase.Forms.ToolBar evnenoCountryKitToolbar = e.ToolBars.Item("Evneno CountryKit - Water");
                evnenoCountryKitToolbar.Buttons.Add(m_ckTBarBtHydraulicDelete, "Delete", CMessage.Get("CLEAN_HYDRAULIC"));
                evnenoCountryKitToolbar.Buttons.Add(m_ckTBarBtHydraulicPopulate, "Add", CMessage.Get("POPULATE_HYDRAULIC"));
                // The handlers are attached after the buttons are added, and a click on either
                // button starts the matching bulk operation below.
                m_ckTBarBtHydraulicDelete.Click += new EventHandler(m_ckTBarBtHydraulicDelete_Click);
                m_ckTBarBtHydraulicPopulate.Click += new EventHandler(m_ckTBarBtHydraulicPopulate_Click);
            }
            catch (Exception exc)
            {
                // Any failure while setting up the toolbar is shown with its full exception text
                // and is not passed back to the host.
                MessageBox.Show(exc.ToString());
            }

        }

        /// <summary>
        /// Clears the hydraulic network by deleting every section and knot feature and then setting
        /// each link column that points to them to null. After this, the next populate run treats
        /// every junction and pipe as unlinked and creates new knots and sections for them. The
        /// progress form is created only after the user confirms.
        /// </summary>
        private void m_ckTBarBtHydraulicDelete_Click(object sender, EventArgs e)
        {
            TBConnection oConnection = Document.Connection;
            Command oCommand = null;
            CFrmProgress frmProgress = null;
            try
            {
                // Any answer other than Yes returns before the progress form exists or any data
                // changes.
                if (MessageBox.Show(CMessage.Get("CLEAN_HYDRAULIC_ASK"), "Topobase", MessageBoxButtons.YesNo) != DialogResult.Yes)
                {
                    return;
                }
                frmProgress = new CFrmProgress();
                // The maximum is set before the first step, so each hlpProgressPerformStep call
                // advances within this range.
                frmProgress.pBar.Maximum = 13;
                FeatureClass fcHydraulicKnot = oConnection.FeatureClasses["WA_HYDRAULIC_KNOT"];
                FeatureClass fcHydraulicSection = oConnection.FeatureClasses["WA_HYDRAULIC_SECTION"];

                StringBuilder sb = new StringBuilder();
                // This text is passed to DeleteFeatures as its condition and matches every row
                // whose FID is zero or more.
                sb.Append("FID > -1 ");
                // Sections carry FROM_HYDRAULIC_KNOT and TO_HYDRAULIC_KNOT values that point at
                // knots, so deleting sections first means no remaining section refers to a knot
                // deleted in the next step.
                fcHydraulicSection.DeleteFeatures(sb.ToString());
                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 1 " + CMessage.Get("EXECUTED_PHASE_2") + " 13 " + CMessage.Get("EXECUTED_PHASE_3"));

                sb = new StringBuilder();
                sb.Append("FID > -1 ");
                fcHydraulicKnot.DeleteFeatures(sb.ToString());
                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 2 " + CMessage.Get("EXECUTED_PHASE_2") + " 13 " + CMessage.Get("EXECUTED_PHASE_3"));

                sb = new StringBuilder();
                // The nine point tables below each get FID_HYDRAULIC_KNOT set to NULL on every
                // row. They are the same tables, in the same order, that populate stages 3 to 11
                // fill, so after this the populate stage 2 filter finds every junction.
                sb.Append("UPDATE WA_VALVE SET FID_HYDRAULIC_KNOT = NULL ");
                oCommand = new Command(sb.ToString(), oConnection);
                oCommand.ExecuteNonQuery();
                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 3 " + CMessage.Get("EXECUTED_PHASE_2") + " 13 " + CMessage.Get("EXECUTED_PHASE_3"));

                sb = new StringBuilder();
                sb.Append("UPDATE WA_HYDRANT SET FID_HYDRAULIC_KNOT = NULL ");
                oCommand = new Command(sb.ToString(), oConnection);
                oCommand.ExecuteNonQuery();
                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 4 " + CMessage.Get("EXECUTED_PHASE_2") + " 13 " + CMessage.Get("EXECUTED_PHASE_3"));

                sb = new StringBuilder();
                sb.Append("UPDATE WA_ARMATURE SET FID_HYDRAULIC_KNOT = NULL ");
                oCommand = new Command(sb.ToString(), oConnection);
                oCommand.ExecuteNonQuery();
                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 5 " + CMessage.Get("EXECUTED_PHASE_2") + " 13 " + CMessage.Get("EXECUTED_PHASE_3"));

                sb = new StringBuilder();
                sb.Append("UPDATE WA_HOUSE_CONNECTOR SET FID_HYDRAULIC_KNOT = NULL ");
                oCommand = new Command(sb.ToString(), oConnection);
                oCommand.ExecuteNonQuery();
                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 6 " + CMessage.Get("EXECUTED_PHASE_2") + " 13 " + CMessage.Get("EXECUTED_PHASE_3"));

                sb = new StringBuilder();
                sb.Append("UPDATE WA_FITTING SET FID_HYDRAULIC_KNOT = NULL ");
                oCommand = new Command(sb.ToString(), oConnection);
                oCommand.ExecuteNonQuery();
                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 7 " + CMessage.Get("EXECUTED_PHASE_2") + " 13 " + CMessage.Get("EXECUTED_PHASE_3"));

                sb = new StringBuilder();
                sb.Append("UPDATE WA_SAMPLE SET FID_HYDRAULIC_KNOT = NULL ");
                oCommand = new Command(sb.ToString(), oConnection);
                oCommand.ExecuteNonQuery();
                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 8 " + CMessage.Get("EXECUTED_PHASE_2") + " 13 " + CMessage.Get("EXECUTED_PHASE_3"));

                sb = new StringBuilder();
                sb.Append("UPDATE WA_FACILITY SET FID_HYDRAULIC_KNOT = NULL ");
                oCommand = new Command(sb.ToString(), oConnection);
                oCommand.ExecuteNonQuery();
                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 9 " + CMessage.Get("EXECUTED_PHASE_2") + " 13 " + CMessage.Get("EXECUTED_PHASE_3"));

                sb = new StringBuilder();
                sb.Append("UPDATE WA_RESERVOIR SET FID_HYDRAULIC_KNOT = NULL ");
                oCommand = new Command(sb.ToString(), oConnection);
                oCommand.ExecuteNonQuery();
                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 10 " + CMessage.Get("EXECUTED_PHASE_2") + " 13 " + CMessage.Get("EXECUTED_PHASE_3"));

                sb = new StringBuilder();
                sb.Append("UPDATE WA_SOURCE SET FID_HYDRAULIC_KNOT = NULL ");
                oCommand = new Command(sb.ToString(), oConnection);
                oCommand.ExecuteNonQuery();
                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 11 " + CMessage.Get("EXECUTED_PHASE_2") + " 13 " + CMessage.Get("EXECUTED_PHASE_3"));

                sb = new StringBuilder();
                // Pipes are reset last, and with FID_HYDRAULIC_SECTION null on every pipe,
                // populate stage 13 creates a section for each of them.
                sb.Append("UPDATE WA_PIPE SET FID_HYDRAULIC_SECTION = NULL ");
                oCommand = new Command(sb.ToString(), oConnection);
                oCommand.ExecuteNonQuery();
                // The stage text is replaced by the success message.
                hlpProgressPerformStep(frmProgress, CMessage.Get("OPERATION_TERMINATED_WITH_SUCCESS"));
            }
            catch (Exception exc)
            {
                // The exception text is shown first and the progress form then shows the failure
                // message; stages completed before the exception are not reverted by this method.
                MessageBox.Show(exc.ToString());
                hlpProgressPerformStep(frmProgress, CMessage.Get("OPERATIONFAILED"));
            }
            finally
            {
                // Disposes the command held in oCommand if one was created before the method ended
                // or failed.
                if (oCommand != null)
                {
                    oCommand.Dispose();
                }
            }
        }

        /// <summary>
        /// Builds the hydraulic network from the water topology in 22 numbered stages. It prunes
        /// knots that no junction references and creates knots for unlinked junctions. It then
        /// links nine point tables to knots, prunes and creates sections for pipes, and links pipes
        /// to sections. Last, it fills each section's from and to knots through the connection
        /// table. Every stage reads what earlier stages wrote, so the order cannot change.
        /// </summary>
        private void m_ckTBarBtHydraulicPopulate_Click(object sender, EventArgs e)
        {
            TBConnection oConnection = Document.Connection;
            Command oCommand = null;
            CFrmProgress frmProgress = null;

            try
            {
                if (MessageBox.Show(CMessage.Get("POPULATE_HYDRAULIC_ASK"), "Topobase", MessageBoxButtons.YesNo) != DialogResult.Yes)
                {
                    return;
                }

                // The WA topology must be initialized before anything is written; otherwise the
                // user is told and the method returns with no progress form and no changes.
                Topology oTopology = oConnection.Topologies.Get("WA");

                if (!oTopology.Initialized)
                {
                    MessageBox.Show(CMessage.Get("INITIALIZE_TOPOLOGY_WA") + ". " + CMessage.Get("OPERATION_TERMINATED"));
                    return;
                }

                frmProgress = new CFrmProgress();
                // The stage labels count up to 23, and the bar advances once per label, so it is
                // full at the last one.
                frmProgress.pBar.Maximum = 23;

                // The junction features come from WA_V_630_LEITUNGSKNOTEN, and the stages below
                // treat its HYDRAULISCHER_KNOTENREF column as the FID of the knot a junction is
                // linked to.
                FeatureClass fcHydraulicKnot = oConnection.FeatureClasses["WA_HYDRAULIC_KNOT"];
                FeatureClass fcJunction = oConnection.FeatureClasses["WA_V_630_LEITUNGSKNOTEN"];
                FeatureClass fcHydraulicSection = oConnection.FeatureClasses["WA_HYDRAULIC_SECTION"];
                FeatureClass fcPipe = oConnection.FeatureClasses["WA_PIPE"];

                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 1 " + CMessage.Get("EXECUTED_PHASE_2") + " 23 " + CMessage.Get("EXECUTED_PHASE_3"));
                StringBuilder sb = new StringBuilder();
                sb.Append("FID NOT IN ");
                sb.Append("(SELECT HYDRAULISCHER_KNOTENREF ");
                sb.Append("FROM WA_V_630_LEITUNGSKNOTEN ");
                // The not-null filter is required: if the NOT IN list holds a NULL, SQL evaluates
                // the condition as unknown for every row and nothing would be deleted. Knots that
                // a junction still references survive this stage.
                sb.Append("WHERE HYDRAULISCHER_KNOTENREF is not null ");
                sb.Append(") ");
                fcHydraulicKnot.DeleteFeatures(sb.ToString());

                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 2 " + CMessage.Get("EXECUTED_PHASE_2") + " 23 " + CMessage.Get("EXECUTED_PHASE_3"));
                sb = new StringBuilder();
                // Only junctions without a knot reference get a new knot, which avoids duplicates
                // on a second run. HYDRAULISCHER_KNOTENREF is the point feature's FID_HYDRAULIC_KNOT,
                // which stages 3 to 11 set, so these junctions read as linked afterwards.
                sb.Append("HYDRAULISCHER_KNOTENREF is null");
                FeatureList listJunction = fcJunction.GetFeatures(sb.ToString());
                // One knot is created per unlinked junction, and each insert happens immediately,
                // so if a later junction fails, the knots already inserted stay.
                foreach (Feature featureJunction in listJunction)
                {
                    Feature featureHydraulicKnot = fcHydraulicKnot.CreateFeature();
                    featureHydraulicKnot.Geometry = featureJunction.Geometry;
                    // NAME_NUMBER stores the junction FID, and stages 3 to 11 join on it against
                    // WA_POINT.FID to find the knot for each point feature.
                    featureHydraulicKnot.Attributes["NAME_NUMBER"].Value = featureJunction.FID;
                    featureHydraulicKnot.Attributes["ID_KNOT_TYPE"].Value = 1;

                    // LETZTE_AENDERUNG is read as text and expected as eight digits of year, month
                    // and day; empty or whitespace-only text leaves DATE_MODIFICATION null.
                    string LETZTE_AENDERUNG = featureJunction.Attributes["LETZTE_AENDERUNG"].ValueString;
                    if (LETZTE_AENDERUNG.Trim().Length == 0)
                    {
                        featureHydraulicKnot.Attributes["DATE_MODIFICATION"].Value = null;
                    }
                    else
                    {
                        // ParseExact with the invariant culture accepts only that exact layout;
                        // any other text throws FormatException, which ends the whole run through
                        // the outer catch.
                        featureHydraulicKnot.Attributes["DATE_MODIFICATION"].Value = DateTime.ParseExact(LETZTE_AENDERUNG, "yyyyMMdd", CultureInfo.InvariantCulture);
                    }
                    fcHydraulicKnot.InsertFeature(ref featureHydraulicKnot);
                }

                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 3 " + CMessage.Get("EXECUTED_PHASE_2") + " 23 " + CMessage.Get("EXECUTED_PHASE_3"));
                sb = new StringBuilder();
                // Stages 3 to 11 share one statement shape over nine tables. For each still
                // unlinked row a, the statement finds the WA_POINT row c whose FID_ATTR equals
                // a.FID, then the knot b whose NAME_NUMBER equals c.FID, and writes b.FID.
                // Example: a valve with FID 500, a point with FID 42 and FID_ATTR 500, and a knot
                // with FID 7 and NAME_NUMBER 42 give the valve FID_HYDRAULIC_KNOT 7. No match
                // writes NULL, the value the row already had, and more than one match makes the
                // scalar subquery fail.
                sb.Append("UPDATE WA_VALVE a ");
                sb.Append("SET a.FID_HYDRAULIC_KNOT = ");
                sb.Append("(SELECT b.FID ");
                sb.Append(" FROM WA_HYDRAULIC_KNOT b, WA_POINT c ");
                sb.Append(" WHERE c.FID = b.NAME_NUMBER and ");
                sb.Append("       c.FID_ATTR = a.FID) ");
                // The null guard keeps links made by earlier runs, so repeating the statement
                // changes only rows that are still unlinked.
                sb.Append("WHERE a.FID_HYDRAULIC_KNOT is null ");
                oCommand = new Command(sb.ToString(), oConnection);
                oCommand.ExecuteNonQuery();

                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 4 " + CMessage.Get("EXECUTED_PHASE_2") + " 23 " + CMessage.Get("EXECUTED_PHASE_3"));
                sb = new StringBuilder();
                sb.Append("UPDATE WA_HYDRANT a ");
                sb.Append("SET a.FID_HYDRAULIC_KNOT = ");
                sb.Append("(SELECT b.FID ");
                sb.Append(" FROM WA_HYDRAULIC_KNOT b, WA_POINT c ");
                sb.Append(" WHERE c.FID = b.NAME_NUMBER and ");
                sb.Append("       c.FID_ATTR = a.FID) ");
                sb.Append("WHERE a.FID_HYDRAULIC_KNOT is null ");
                oCommand = new Command(sb.ToString(), oConnection);
                oCommand.ExecuteNonQuery();

                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 5 " + CMessage.Get("EXECUTED_PHASE_2") + " 23 " + CMessage.Get("EXECUTED_PHASE_3"));
                sb = new StringBuilder();
                sb.Append("UPDATE WA_ARMATURE a ");
                sb.Append("SET a.FID_HYDRAULIC_KNOT = ");
                sb.Append("(SELECT b.FID ");
                sb.Append(" FROM WA_HYDRAULIC_KNOT b, WA_POINT c ");
                sb.Append(" WHERE c.FID = b.NAME_NUMBER and ");
                sb.Append("       c.FID_ATTR = a.FID) ");
                sb.Append("WHERE a.FID_HYDRAULIC_KNOT is null ");
                oCommand = new Command(sb.ToString(), oConnection);
                oCommand.ExecuteNonQuery();

                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 6 " + CMessage.Get("EXECUTED_PHASE_2") + " 23 " + CMessage.Get("EXECUTED_PHASE_3"));
                sb = new StringBuilder();
                sb.Append("UPDATE WA_HOUSE_CONNECTOR a ");
                sb.Append("SET a.FID_HYDRAULIC_KNOT = ");
                sb.Append("(SELECT b.FID ");
                sb.Append(" FROM WA_HYDRAULIC_KNOT b, WA_POINT c ");
                sb.Append(" WHERE c.FID = b.NAME_NUMBER and ");
                sb.Append("       c.FID_ATTR = a.FID) ");
                sb.Append("WHERE a.FID_HYDRAULIC_KNOT is null ");
                oCommand = new Command(sb.ToString(), oConnection);
                oCommand.ExecuteNonQuery();

                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 7 " + CMessage.Get("EXECUTED_PHASE_2") + " 23 " + CMessage.Get("EXECUTED_PHASE_3"));
                sb = new StringBuilder();
                sb.Append("UPDATE WA_FITTING a ");
                sb.Append("SET a.FID_HYDRAULIC_KNOT = ");
                sb.Append("(SELECT b.FID ");
                sb.Append(" FROM WA_HYDRAULIC_KNOT b, WA_POINT c ");
                sb.Append(" WHERE c.FID = b.NAME_NUMBER and ");
                sb.Append("       c.FID_ATTR = a.FID) ");
                sb.Append("WHERE a.FID_HYDRAULIC_KNOT is null ");
                oCommand = new Command(sb.ToString(), oConnection);
                oCommand.ExecuteNonQuery();

                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 8 " + CMessage.Get("EXECUTED_PHASE_2") + " 23 " + CMessage.Get("EXECUTED_PHASE_3"));
                sb = new StringBuilder();
                sb.Append("UPDATE WA_SAMPLE a ");
                sb.Append("SET a.FID_HYDRAULIC_KNOT = ");
                sb.Append("(SELECT b.FID ");
                sb.Append(" FROM WA_HYDRAULIC_KNOT b, WA_POINT c ");
                sb.Append(" WHERE c.FID = b.NAME_NUMBER and ");
                sb.Append("       c.FID_ATTR = a.FID) ");
                sb.Append("WHERE a.FID_HYDRAULIC_KNOT is null ");
                oCommand = new Command(sb.ToString(), oConnection);
                oCommand.ExecuteNonQuery();

                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 9 " + CMessage.Get("EXECUTED_PHASE_2") + " 23 " + CMessage.Get("EXECUTED_PHASE_3"));
                sb = new StringBuilder();
                sb.Append("UPDATE WA_FACILITY a ");
                sb.Append("SET a.FID_HYDRAULIC_KNOT = ");
                sb.Append("(SELECT b.FID ");
                sb.Append(" FROM WA_HYDRAULIC_KNOT b, WA_POINT c ");
                sb.Append(" WHERE c.FID = b.NAME_NUMBER and ");
                sb.Append("       c.FID_ATTR = a.FID) ");
                sb.Append("WHERE a.FID_HYDRAULIC_KNOT is null ");
                oCommand = new Command(sb.ToString(), oConnection);
                oCommand.ExecuteNonQuery();

                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 10 " + CMessage.Get("EXECUTED_PHASE_2") + " 23 " + CMessage.Get("EXECUTED_PHASE_3"));
                sb = new StringBuilder();
                sb.Append("UPDATE WA_RESERVOIR a ");
                sb.Append("SET a.FID_HYDRAULIC_KNOT = ");
                sb.Append("(SELECT b.FID ");
                sb.Append(" FROM WA_HYDRAULIC_KNOT b, WA_POINT c ");
                sb.Append(" WHERE c.FID = b.NAME_NUMBER and ");
                sb.Append("       c.FID_ATTR = a.FID) ");
                sb.Append("WHERE a.FID_HYDRAULIC_KNOT is null ");
                oCommand = new Command(sb.ToString(), oConnection);
                oCommand.ExecuteNonQuery();

                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 11 " + CMessage.Get("EXECUTED_PHASE_2") + " 23 " + CMessage.Get("EXECUTED_PHASE_3"));
                sb = new StringBuilder();
                sb.Append("UPDATE WA_SOURCE a ");
                sb.Append("SET a.FID_HYDRAULIC_KNOT = ");
                sb.Append("(SELECT b.FID ");
                sb.Append(" FROM WA_HYDRAULIC_KNOT b, WA_POINT c ");
                sb.Append(" WHERE c.FID = b.NAME_NUMBER and ");
                sb.Append("       c.FID_ATTR = a.FID) ");
                sb.Append("WHERE a.FID_HYDRAULIC_KNOT is null ");
                oCommand = new Command(sb.ToString(), oConnection);
                oCommand.ExecuteNonQuery();

                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 12 " + CMessage.Get("EXECUTED_PHASE_2") + " 23 " + CMessage.Get("EXECUTED_PHASE_3"));
                sb = new StringBuilder();
                // Stage 12 removes the sections that no pipe points to; the not-null filter is
                // needed for the same NOT IN reason as in stage 1.
                sb.Append("FID NOT IN ");
                sb.Append("(SELECT FID_HYDRAULIC_SECTION ");
                sb.Append("FROM WA_PIPE ");
                sb.Append("WHERE FID_HYDRAULIC_SECTION is not null ");
                sb.Append(") ");
                fcHydraulicSection.DeleteFeatures(sb.ToString());

                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 13 " + CMessage.Get("EXECUTED_PHASE_2") + " 23 " + CMessage.Get("EXECUTED_PHASE_3"));
                sb = new StringBuilder();
                sb.Append("FID_HYDRAULIC_SECTION is null");
                // Pipes that are still without a section each get a new one in this loop.
                FeatureList listPipe = fcPipe.GetFeatures(sb.ToString());
                foreach (Feature featurePipe in listPipe)
                {
                    Feature featureHydraulicSection = fcHydraulicSection.CreateFeature();
                    sb = new StringBuilder();
                    // The pipe FID is concatenated into the SQL text, and the sum covers every
                    // WA_LINE row whose FID_ATTR is this pipe. Example: lines of length 12.5 and
                    // 7.5 give 20.
                    sb.Append("SELECT SUM(LENGTH) FROM WA_LINE WHERE FID_ATTR = " + featurePipe.FID);
                    oCommand = new Command(sb.ToString(), oConnection);
                    // The scalar result is converted to text and written to REFERENCE_LENGTH in
                    // that form; each iteration assigns a new command to oCommand, replacing the
                    // previous one.
                    string reference_length = oCommand.ExecuteScalar().ToString();
                    // NAME_NUMBER holds the pipe FID, which stage 14 uses to link the pipe back to
                    // this section.
                    featureHydraulicSection.Attributes["NAME_NUMBER"].Value = featurePipe.FID;
                    featureHydraulicSection.Attributes["REFERENCE_LENGTH"].Value = reference_length;
                    // A missing outside diameter is written as 0 and not left null.
                    if (featurePipe.Attributes["DIAMETER_OUTSIDE"].Value == null)
                    {
                        featureHydraulicSection.Attributes["REFERENCE_DIAMETER"].Value = 0;
                    }
                    else
                    {
                        featureHydraulicSection.Attributes["REFERENCE_DIAMETER"].Value = featurePipe.Attributes["DIAMETER_OUTSIDE"].Value;
                    }
                    featureHydraulicSection.Attributes["DATE_MODIFICATION"].Value = featurePipe.Attributes["DATE_MODIFICATION"].Value;
                    fcHydraulicSection.InsertFeature(ref featureHydraulicSection);
                }

                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 14 " + CMessage.Get("EXECUTED_PHASE_2") + " 23 " + CMessage.Get("EXECUTED_PHASE_3"));
                sb = new StringBuilder();
                // Stage 14 must follow stage 13. For each pipe still without a section, it looks
                // up the section whose NAME_NUMBER equals the pipe FID and stores that section's
                // FID. Example: pipe 300 and a section with FID 9 and NAME_NUMBER 300 give the
                // pipe FID_HYDRAULIC_SECTION 9.
                sb.Append("UPDATE WA_PIPE a ");
                sb.Append("SET a.FID_HYDRAULIC_SECTION = ");
                sb.Append("(SELECT b.FID ");
                sb.Append(" FROM WA_HYDRAULIC_SECTION b ");
                sb.Append(" WHERE a.FID = b.NAME_NUMBER ");
                sb.Append(") ");
                sb.Append("WHERE a.FID_HYDRAULIC_SECTION is null ");
                oCommand = new Command(sb.ToString(), oConnection);
                oCommand.ExecuteNonQuery();

                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 15 " + CMessage.Get("EXECUTED_PHASE_2") + " 23 " + CMessage.Get("EXECUTED_PHASE_3"));
                sb = new StringBuilder();
                // Stages 15 to 18 set FROM_HYDRAULIC_KNOT by walking from junction a through
                // connection b, line c, pipe d and section e back to section z. This first stage
                // has no outer WHERE, so it rewrites every section and writes NULL wherever no row
                // matches; stages 16 to 18 then fill only the sections still null. Here the
                // junction is the connection's FID_FROM, the line is its FID_TO with F_CLASS_ID_TO
                // 22, and FLOW must be 1.
                sb.Append("UPDATE WA_HYDRAULIC_SECTION z ");
                sb.Append("SET z.FROM_HYDRAULIC_KNOT =  ");
                // min reduces several matching junctions to one value, so the scalar subquery
                // never returns more than one row; over no rows it yields NULL, which the later
                // fallbacks pick up. Example: if knot refs 7 and 12 both match, 7 is written.
                sb.Append("(SELECT min(a.HYDRAULISCHER_KNOTENREF) ");
                sb.Append(" FROM WA_V_630_LEITUNGSKNOTEN a, ");
                sb.Append("      WA_CONN b, ");
                sb.Append("      WA_LINE c, ");
                sb.Append("      WA_PIPE d, ");
                sb.Append("      WA_HYDRAULIC_SECTION e ");
                sb.Append(" WHERE a.FID = b.FID_FROM and ");
                sb.Append("       b.FID_TO = c.FID and ");
                sb.Append("       b.FLOW = 1 and ");
                sb.Append("       b.F_CLASS_ID_TO = 22 and ");
                sb.Append("       c.FID_ATTR = d.FID and ");
                sb.Append("       d.FID_HYDRAULIC_SECTION = e.FID and ");
                sb.Append("       e.FID = z.FID) ");
                oCommand = new Command(sb.ToString(), oConnection);
                oCommand.ExecuteNonQuery();

                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 16 " + CMessage.Get("EXECUTED_PHASE_2") + " 23 " + CMessage.Get("EXECUTED_PHASE_3"));
                sb = new StringBuilder();
                // This stage runs the same walk with the connection read the other way round: the
                // junction is FID_TO and the line is FID_FROM with F_CLASS_ID_FROM 22, and FLOW
                // must still be 1.
                sb.Append("UPDATE WA_HYDRAULIC_SECTION z ");
                sb.Append("SET z.FROM_HYDRAULIC_KNOT =  ");
                sb.Append("(SELECT min(a.HYDRAULISCHER_KNOTENREF) ");
                sb.Append(" FROM WA_V_630_LEITUNGSKNOTEN a, ");
                sb.Append("      WA_CONN b, ");
                sb.Append("      WA_LINE c, ");
                sb.Append("      WA_PIPE d, ");
                sb.Append("      WA_HYDRAULIC_SECTION e ");
                sb.Append(" WHERE a.FID = b.FID_TO and ");
                sb.Append("       b.FID_FROM = c.FID and ");
                sb.Append("       b.FLOW = 1 and ");
                sb.Append("       b.F_CLASS_ID_FROM = 22 and ");
                sb.Append("       c.FID_ATTR = d.FID and ");
                sb.Append("       d.FID_HYDRAULIC_SECTION = e.FID and ");
                sb.Append("       e.FID = z.FID) ");
                sb.Append("WHERE z.FROM_HYDRAULIC_KNOT is NULL ");
                oCommand = new Command(sb.ToString(), oConnection);
                oCommand.ExecuteNonQuery();

                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 17 " + CMessage.Get("EXECUTED_PHASE_2") + " 23 " + CMessage.Get("EXECUTED_PHASE_3"));
                // This fallback drops the FLOW condition and keeps the junction as FID_FROM; it
                // applies only to sections that both FLOW 1 stages left empty.
                sb = new StringBuilder();
                sb.Append("UPDATE WA_HYDRAULIC_SECTION z ");
                sb.Append("SET z.FROM_HYDRAULIC_KNOT =  ");
                sb.Append("(SELECT min(a.HYDRAULISCHER_KNOTENREF) ");
                sb.Append(" FROM WA_V_630_LEITUNGSKNOTEN a, ");
                sb.Append("      WA_CONN b, ");
                sb.Append("      WA_LINE c, ");
                sb.Append("      WA_PIPE d, ");
                sb.Append("      WA_HYDRAULIC_SECTION e ");
                sb.Append(" WHERE a.FID = b.FID_FROM and ");
                sb.Append("       b.FID_TO = c.FID and ");
                sb.Append("       b.F_CLASS_ID_TO = 22 and ");
                sb.Append("       c.FID_ATTR = d.FID and ");
                sb.Append("       d.FID_HYDRAULIC_SECTION = e.FID and ");
                sb.Append("       e.FID = z.FID) ");
                sb.Append("WHERE z.FROM_HYDRAULIC_KNOT is NULL ");
                oCommand = new Command(sb.ToString(), oConnection);
                oCommand.ExecuteNonQuery();

                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 18 " + CMessage.Get("EXECUTED_PHASE_2") + " 23 " + CMessage.Get("EXECUTED_PHASE_3"));
                sb = new StringBuilder();
                // The last FROM fallback has no FLOW condition, with the junction as FID_TO and
                // the line as FID_FROM.
                sb.Append("UPDATE WA_HYDRAULIC_SECTION z ");
                sb.Append("SET z.FROM_HYDRAULIC_KNOT =  ");
                sb.Append("(SELECT min(a.HYDRAULISCHER_KNOTENREF) ");
                sb.Append(" FROM WA_V_630_LEITUNGSKNOTEN a, ");
                sb.Append("      WA_CONN b, ");
                sb.Append("      WA_LINE c, ");
                sb.Append("      WA_PIPE d, ");
                sb.Append("      WA_HYDRAULIC_SECTION e ");
                sb.Append(" WHERE a.FID = b.FID_TO and ");
                sb.Append("       b.FID_FROM = c.FID and ");
                sb.Append("       b.F_CLASS_ID_FROM = 22 and ");
                sb.Append("       c.FID_ATTR = d.FID and ");
                sb.Append("       d.FID_HYDRAULIC_SECTION = e.FID and ");
                sb.Append("       e.FID = z.FID) ");
                sb.Append("WHERE z.FROM_HYDRAULIC_KNOT is NULL ");
                oCommand = new Command(sb.ToString(), oConnection);
                oCommand.ExecuteNonQuery();

                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 19 " + CMessage.Get("EXECUTED_PHASE_2") + " 23 " + CMessage.Get("EXECUTED_PHASE_3"));
                sb = new StringBuilder();
                // Stages 19 to 22 repeat the same four walks for TO_HYDRAULIC_KNOT, and the first
                // two require FLOW 2. Like stage 15, this first stage has no outer WHERE and
                // resets every section's TO value, so a rerun recomputes it; the later three fill
                // only nulls.
                sb.Append("UPDATE WA_HYDRAULIC_SECTION z ");
                sb.Append("SET z.TO_HYDRAULIC_KNOT =  ");
                sb.Append("(SELECT min(a.HYDRAULISCHER_KNOTENREF) ");
                sb.Append(" FROM WA_V_630_LEITUNGSKNOTEN a, ");
                sb.Append("      WA_CONN b, ");
                sb.Append("      WA_LINE c, ");
                sb.Append("      WA_PIPE d, ");
                sb.Append("      WA_HYDRAULIC_SECTION e ");
                sb.Append(" WHERE a.FID = b.FID_FROM and ");
                sb.Append("       b.FID_TO = c.FID and ");
                sb.Append("       b.FLOW = 2 and ");
                sb.Append("       b.F_CLASS_ID_TO = 22 and ");
                sb.Append("       c.FID_ATTR = d.FID and ");
                sb.Append("       d.FID_HYDRAULIC_SECTION = e.FID and ");
                sb.Append("       e.FID = z.FID) ");
                oCommand = new Command(sb.ToString(), oConnection);
                oCommand.ExecuteNonQuery();

                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 20 " + CMessage.Get("EXECUTED_PHASE_2") + " 23 " + CMessage.Get("EXECUTED_PHASE_3"));
                sb = new StringBuilder();
                // Reverse direction with FLOW 2: the junction is FID_TO and the line is FID_FROM.
                sb.Append("UPDATE WA_HYDRAULIC_SECTION z ");
                sb.Append("SET z.TO_HYDRAULIC_KNOT =  ");
                sb.Append("(SELECT min(a.HYDRAULISCHER_KNOTENREF) ");
                sb.Append(" FROM WA_V_630_LEITUNGSKNOTEN a, ");
                sb.Append("      WA_CONN b, ");
                sb.Append("      WA_LINE c, ");
                sb.Append("      WA_PIPE d, ");
                sb.Append("      WA_HYDRAULIC_SECTION e ");
                sb.Append(" WHERE a.FID = b.FID_TO and ");
                sb.Append("       b.FID_FROM = c.FID and ");
                sb.Append("       b.FLOW = 2 and ");
                sb.Append("       b.F_CLASS_ID_FROM = 22 and ");
                sb.Append("       c.FID_ATTR = d.FID and ");
                sb.Append("       d.FID_HYDRAULIC_SECTION = e.FID and ");
                sb.Append("       e.FID = z.FID) ");
                sb.Append("WHERE z.TO_HYDRAULIC_KNOT is NULL ");
                oCommand = new Command(sb.ToString(), oConnection);
                oCommand.ExecuteNonQuery();

                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 21 " + CMessage.Get("EXECUTED_PHASE_2") + " 23 " + CMessage.Get("EXECUTED_PHASE_3"));
                sb = new StringBuilder();
                // This TO fallback has no FLOW condition and keeps the junction as FID_FROM; its
                // join is the same as in stage 17.
                sb.Append("UPDATE WA_HYDRAULIC_SECTION z ");
                sb.Append("SET z.TO_HYDRAULIC_KNOT =  ");
                sb.Append("(SELECT min(a.HYDRAULISCHER_KNOTENREF) ");
                sb.Append(" FROM WA_V_630_LEITUNGSKNOTEN a, ");
                sb.Append("      WA_CONN b, ");
                sb.Append("      WA_LINE c, ");
                sb.Append("      WA_PIPE d, ");
                sb.Append("      WA_HYDRAULIC_SECTION e ");
                sb.Append(" WHERE a.FID = b.FID_FROM and ");
                sb.Append("       b.FID_TO = c.FID and ");
                sb.Append("       b.F_CLASS_ID_TO = 22 and ");
                sb.Append("       c.FID_ATTR = d.FID and ");
                sb.Append("       d.FID_HYDRAULIC_SECTION = e.FID and ");
                sb.Append("       e.FID = z.FID) ");
                sb.Append("WHERE z.TO_HYDRAULIC_KNOT is NULL ");
                oCommand = new Command(sb.ToString(), oConnection);
                oCommand.ExecuteNonQuery();

                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 22 " + CMessage.Get("EXECUTED_PHASE_2") + " 23 " + CMessage.Get("EXECUTED_PHASE_3"));
                sb = new StringBuilder();
                // The last TO fallback has no FLOW condition, with the junction as FID_TO.
                sb.Append("UPDATE WA_HYDRAULIC_SECTION z ");
                sb.Append("SET z.TO_HYDRAULIC_KNOT =  ");
                sb.Append("(SELECT min(a.HYDRAULISCHER_KNOTENREF) ");
                sb.Append(" FROM WA_V_630_LEITUNGSKNOTEN a, ");
                sb.Append("      WA_CONN b, ");
                sb.Append("      WA_LINE c, ");
                sb.Append("      WA_PIPE d, ");
                sb.Append("      WA_HYDRAULIC_SECTION e ");
                sb.Append(" WHERE a.FID = b.FID_TO and ");
                sb.Append("       b.FID_FROM = c.FID and ");
                sb.Append("       b.F_CLASS_ID_FROM = 22 and ");
                sb.Append("       c.FID_ATTR = d.FID and ");
                sb.Append("       d.FID_HYDRAULIC_SECTION = e.FID and ");
                sb.Append("       e.FID = z.FID) ");
                sb.Append("WHERE z.TO_HYDRAULIC_KNOT is NULL ");
                oCommand = new Command(sb.ToString(), oConnection);
                oCommand.ExecuteNonQuery();

                hlpProgressPerformStep(frmProgress, CMessage.Get("OPERATION_TERMINATED_WITH_SUCCESS"));
            }
            catch (Exception exc)
            {
                // The exception text is shown first and the progress form then shows the failure
                // message; changes from completed stages remain, because this method does not undo
                // them.
                MessageBox.Show(exc.ToString());
                hlpProgressPerformStep(frmProgress, CMessage.Get("OPERATIONFAILED"));
            }
            finally
            {
                // Disposes the command held in oCommand, if one was created, whether the run
                // succeeded or failed.
                if (oCommand != null)
                {
                    oCommand.Dispose();
                }
            }
        }
        /// <summary>
        /// Both handlers share this helper, which writes the stage text, advances the bar by its
        /// Step value, and shows and repaints the form. Exceptions raised here are shown and
        /// swallowed, so a display problem does not abort the calling stage.
        /// </summary>
        private void hlpProgressPerformStep(CFrmProgress frmProgress, string state)
        {
            try
            {
                frmProgress.lbState.Text = state;
                frmProgress.pBar.PerformStep();
                // Show opens the form without blocking. Refresh forces an immediate repaint,
                // because the handlers do their database work on the UI thread, and the form would
                // otherwise not be redrawn until they return.
                frmProgress.Show();
                frmProgress.Refresh();
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.ToString());
            }
        }
   }
}
