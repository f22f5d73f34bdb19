/*
 * Builds Visio server diagrams from a DataSet. Each non-empty table becomes a page holding an
 * Ethernet bar shape and rows of server shapes. Each server shape is linked to a row of a data
 * recordset imported from the table's XML, and a connector joins it to the bar. CreateDocument
 * walks the tables and calls CreateDiagram once per table. CreateDiagram sizes the page and the
 * bar, then hands the shapes to ConfigureMachineShapes, which goes through AddDynamicConnector and
 * AddConnectionPointToShape for each server. The spacing fields and IsNewPage are shared state:
 * CreateDiagram sets spacing before ConfigureMachineShapes reads it, and IsNewPage decides whether
 * a table reuses the active page.
 */
using System;
using System.Collections;
using Microsoft.Office.Interop.Visio;
using System.Windows.Forms;
using System.Data;
using System.Threading;
using cyreVex.Framework;
using cyreVex.ExceptionHandler;
using System.Globalization;

namespace cyreVex.ServerDataAddIn
{
    /// <summary>
    /// One instance keeps the Visio application and the DataSet for its whole life. IsNewPage is
    /// never reset, so after the first table every later diagram from the same instance goes on a
    /// new page.
    /// </summary>
    public class DiagramGenerator
    {
        #region Variables

        /// <summary>
        /// Class name recorded in every vaCustomException trace raised here.
        /// </summary>
        private const string mClassName = "DiagramGenerator";
        /// <summary>
        /// Four rows of five shapes make 20 slots, which is the unit CreateDiagram divides the
        /// server count by to get noOfPages.
        /// </summary>
        const int maxRowsPerPage = 4;
        const int maxShapesPerRow = 5;
        readonly string ServerMasterName = "Server";
        readonly string EthernetMasterName = "Ethernet";
        /// <summary>
        /// The starting value matches 4 × 5, but CreateDiagram overwrites it with the server count
        /// of each table before reading it.
        /// </summary>
        int maxShapesPerPage = 20;
        Microsoft.Office.Interop.Visio.Application VisioApp;

        System.Data.DataSet ServerData;

        /// <summary>
        /// Stays false for the first table, so that diagram is drawn on the active window's page;
        /// CreateDocument sets it to true afterwards.
        /// </summary>
        bool IsNewPage;

        int NodeCount;

        /// <summary>
        /// Written by CalculateSpacingX and CalculateSpacingY inside CreateDiagram and read by
        /// ConfigureMachineShapes; with the default 0, X never passes the wrap limit and every
        /// shape lands on the same point, so the calculations must run first.
        /// </summary>
        double spacingForX;
        double spacingForY;
        #endregion

        #region Constructor
        public DiagramGenerator(Microsoft.Office.Interop.Visio.Application vsoApplication, DataSet dswebData)
        {
            VisioApp = vsoApplication;
            ServerData = dswebData;          
        }
        #endregion

        #region Methods
        /// <summary>
        /// Opens or reuses a drawing, then turns each table with at least one row into its own
        /// diagram page, in table order.
        /// </summary>
        public void CreateDocument()
        {
            // A missing application returns quietly, without any error.
            if (VisioApp == null)
                return;
            try
            {
                //Specify the new document's path and name.
                string path = Utilities.AppPath()+"TemplateSCOM.vst";
                // A template-based document is created only when the current drawing has several
                // pages, no active page, or shapes on its active page; a single empty page is
                // reused as it is.
                if ((VisioApp.ActiveDocument.Pages.Count > 1) || 
                    VisioApp.ActiveDocument.Application.ActivePage == null ||
                    VisioApp.ActiveDocument.Application.ActivePage.Shapes.Count != 0)
                {
                    VisioApp.Documents.AddEx(path,
                            Microsoft.Office.Interop.Visio.VisMeasurementSystem.visMSDefault,
                            0, 0);
                }
                // Lets pending window messages be processed after the document switch, before the
                // tables are read.
                System.Windows.Forms.Application.DoEvents();
                string xmlData = string.Empty;
                int TableCount = ServerData.Tables.Count;
                for (int ii = 0; ii < TableCount; ii++)
                {
                    if (ServerData.Tables[ii].Rows.Count > 0)
                    {
                        ArrayList[] servers = new ArrayList[3];
                        ArrayList servernames = new ArrayList();
                        ArrayList assetNumbers = new ArrayList();
                        ArrayList serventImage = new ArrayList();

                        // Starting at 1 keeps the table's first row out of the server lists; that
                        // row still goes into the XML, and DropPageLabel links the page label to
                        // it.
                        for (int jj = 1; jj < ServerData.Tables[ii].Rows.Count; jj++)
                        {
                            servernames.Add(ServerData.Tables[ii].Rows[jj][0].ToString());
                            // Column 0 fills both the name list and the asset list; column 1 fills
                            // the third list, which ConfigureMachineShapes writes to both
                            // IPAddress and ProductDescription.
                            assetNumbers.Add(ServerData.Tables[ii].Rows[jj][0].ToString());
                            serventImage.Add(ServerData.Tables[ii].Rows[jj][1].ToString());
                        }
                        // The slot order is a contract with ConfigureMachineShapes: 0 holds names,
                        // 1 asset numbers, 2 column 1 values. CreateDiagram counts the servers
                        // from slot 1.
                        servers[0] = servernames;
                        servers[1] = assetNumbers;
                        servers[2] = serventImage;
                        // The full table, first row included, is serialized, so recordset rows
                        // line up one-to-one with table rows.
                        xmlData = Utilities.ConvertAdoRecordsetToXML(ServerData.Tables[ii]);
                        NodeCount = ServerData.Tables[ii].Rows.Count - 1;
                        CreateDiagram(servers, xmlData, ServerData.Tables[ii].TableName);
                        // From here on, each remaining table gets a fresh page instead of drawing
                        // over this one.
                        IsNewPage = true;
                    }
                }

            }
            catch (ThreadAbortException ex)
            {
                //Ignore the exception.
            }
            catch (vaCustomException exCustom)
            {
                // An error already wrapped further down keeps its earlier trace and gets this
                // method appended before it is rethrown; any other exception is wrapped in a new
                // vaCustomException carrying this class and method name.
                exCustom.AddTrace(mClassName, "CreateDocument");
                throw exCustom;
            }
            catch (Exception exin)
            {
                throw new vaCustomException(exin, mClassName, "CreateDocument");
            }

        }

        /// <summary>
        /// Imports the table as a recordset, sizes the page and the Ethernet bar from the server
        /// count, places the shapes, and adds the page label. All shape changes sit inside one
        /// Visio undo scope.
        /// </summary>
        public void CreateDiagram(Object serversList, string dataXML, string dataName)
        {
            int undoScope = 0;
            try
            {
                Microsoft.Office.Interop.Visio.DataRecordset dsweb;
                Microsoft.Office.Interop.Visio.Document vsoDoc;
                // The object must be the three-list ArrayList array built by CreateDocument;
                // anything else fails the cast and is rethrown wrapped.
                ArrayList[] servers = (ArrayList[])serversList;

                vsoDoc = VisioApp.ActiveDocument;
                // Server count taken from the asset list, which is always as long as the other two
                // lists.
                int maximumCount = servers[1].Count;
                // Because of this assignment, the page-split check below always sees a count equal
                // to the limit.
                maxShapesPerPage = maximumCount;
                // The recordset is named after the table and must exist before shapes can be
                // linked to its ID.
                dsweb = vsoDoc.DataRecordsets.AddFromXML(dataXML, 0, dataName);

                // The scope opens after the recordset import, so cancelling it only rolls back the
                // page and shape changes that follow.
                undoScope = VisioApp.BeginUndoScope("Server Diagram");

                Microsoft.Office.Interop.Visio.Document vsoDocument;
                vsoDocument = VisioApp.ActiveDocument;

                Microsoft.Office.Interop.Visio.Master vsoServerMaster;
                Microsoft.Office.Interop.Visio.Master vsoEthernetMaster;
                Microsoft.Office.Interop.Visio.Master vsoSystemCenterLabel;
                // The stencil document must already be open in Visio under this name with these
                // masters; a missing one raises a COM error that is rethrown wrapped.
                vsoServerMaster = VisioApp.Documents["StencilSCOMSCCM.vss"].Masters.get_ItemU(ServerMasterName);
                vsoEthernetMaster = VisioApp.Documents["StencilSCOMSCCM.vss"].Masters.get_ItemU(EthernetMasterName);
                vsoSystemCenterLabel = VisioApp.Documents["StencilSCOMSCCM.vss"].Masters.get_ItemU("SystemCenterLabel");

                Array arrayMasterNames;
                VisioApp.Documents["StencilSCOMSCCM.vss"].Masters.GetNamesU(out arrayMasterNames);

                Microsoft.Office.Interop.Visio.Window vsoWindow;
                vsoWindow = VisioApp.ActiveWindow;
                Microsoft.Office.Interop.Visio.Page vsoPage;
                // The active window's page is only used when IsNewPage is false, which means the
                // first table.
                vsoPage = vsoWindow.PageAsObj;

                // Ceiling of count / 20. For example, 23 servers give 1 with remainder 3, so 2; 20
                // give 1; 0 gives 0.
                int noOfPages = maximumCount / (maxRowsPerPage * maxShapesPerRow);
                int remainder = maximumCount % (maxRowsPerPage * maxShapesPerRow);
                if (remainder != 0)
                    noOfPages++;

                int indexFirstMachineShape = 0;
                double EthernetPinX = 0.35;
                // The bar's base height is 3.825 in per 20-server block, before the row adjustment
                // below.
                double EthernetPinY = 3.825 * noOfPages;
                string EthernetWidthUnit = " in";

                double ethernetWidth = 7.6;
                int shapesPerRow = 0;
                int remainderPerRow = 0;
                int shapesToBeInsert = maximumCount;
                int currentShapesInThePage = 0;

                // With five per row and four rows, this gives (11 − 1) / 5 = 2.0 in across and 7.2
                // / 4 = 1.8 in down.
                CalculateSpacingX(maxShapesPerRow);
                CalculateSpacingY(maxRowsPerPage);
                if (IsNewPage)
                {
                    // AutoSize is on only while the page is added; it is switched off again once
                    // the fixed size is written.
                    vsoPage = vsoDocument.Pages.Add();
                    vsoPage.AutoSize = true;
                }
                vsoPage.Name = dataName;
                vsoPage.Application.ActiveWindow.ShowGrid = 0;
                vsoPage.ThemeColors = "visThemeColorsBasic";
                vsoPage.ThemeEffects = "visThemeEffectsBasicShadow";
                vsoPage.Application.ActiveDocument.PrintLandscape = true;
                vsoPage.PageSheet.get_Cells("PageWidth").FormulaU = "11 in";
                // The invariant culture keeps a period as the decimal mark in the formula. For
                // example, two blocks give "17 in".
                vsoPage.PageSheet.get_Cells("PageHeight").FormulaU = Convert.ToString(8.5 * noOfPages, CultureInfo.InvariantCulture) + " in";
                vsoPage.AutoSize = false;

                // Since maxShapesPerPage equals maximumCount, this branch is always taken and
                // every server of the table lands on this one page.
                if (shapesToBeInsert >= maxShapesPerPage)
                {
                    currentShapesInThePage = maxShapesPerPage;
                    shapesToBeInsert = shapesToBeInsert - maxShapesPerPage;
                }
                else
                {
                    currentShapesInThePage = shapesToBeInsert;
                }

                // Despite its name, this holds the number of rows, the ceiling of shapes / 5. For
                // example, 7 servers give 2 rows and 23 give 5.
                shapesPerRow = currentShapesInThePage / maxShapesPerRow;
                remainderPerRow = currentShapesInThePage % maxShapesPerRow;
                if (remainderPerRow != 0)
                    shapesPerRow++;
                // The bar shrinks by one row spacing for each unused row out of four. For 7
                // servers, 7.6 − (4 − 2) × 1.8 = 4.0 in; for 23 servers, 7.6 + 1.8 = 9.4 in.
                ethernetWidth -= (maxRowsPerPage - shapesPerRow) * spacingForY;
                // For 7 servers, 3.825 + (4 × 1 − 2) × 0.9 = 5.625. For 0 servers, both terms are
                // 0, so the pin Y stays at 0.
                EthernetPinY += (maxRowsPerPage * noOfPages - shapesPerRow) * (spacingForY / 2);
                Microsoft.Office.Interop.Visio.Shape vsoEthernetShape;
                // The bar length is set through its Width cell, and ConfigureMachineShapes
                // measures rows from pinY plus half this width.
                vsoEthernetShape = vsoPage.Drop(vsoEthernetMaster, EthernetPinX, EthernetPinY);
                vsoEthernetShape.get_CellsSRC((short)Microsoft.Office.Interop.Visio.VisSectionIndices.visSectionObject,
                    (short)Microsoft.Office.Interop.Visio.VisRowIndices.visRowXFormOut, (Int16)Microsoft.Office.Interop.Visio.VisCellIndices.visXFormWidth).FormulaU = Convert.ToString(ethernetWidth, CultureInfo.InvariantCulture) + EthernetWidthUnit;

                // The bar's pin Y and length are passed along so the first machine row lines up
                // with the top end of the bar.
                ConfigureMachineShapes(vsoPage, vsoServerMaster, currentShapesInThePage, vsoEthernetShape,
                    ethernetWidth, servers, indexFirstMachineShape, dsweb, EthernetPinY);
                indexFirstMachineShape += currentShapesInThePage;


                // The page height is recomputed to the top of the bar plus 1 in. For 7 servers
                // that is 5.625 + 2 + 1 = 8.625 in; with no servers it is 0.4 / 2 + 1 = 1.2 in.
                vsoPage.PageSheet.get_Cells("PageHeight").FormulaU =
                    Convert.ToString(EthernetPinY + ethernetWidth / 2 + 1, CultureInfo.InvariantCulture) + " in";

                // The label is dropped after the final height is set, so it sits relative to the
                // new top edge.
                DropPageLabel(dsweb, vsoSystemCenterLabel, vsoPage);
                // The undo scope is committed on success; on an exception, finally cancels it.
                VisioApp.EndUndoScope(undoScope, true);
                // Zeroing the id keeps the finally block from ending this already committed scope
                // a second time.
                undoScope = 0;
            }
            catch (ThreadAbortException ex)
            {
                //Ignore the exception.
            }
            catch (vaCustomException exCustom)
            {
                exCustom.AddTrace(mClassName, "CreateDiagram");
                throw exCustom;
            }
            catch (Exception exin)
            {
                throw new vaCustomException(exin, mClassName, "CreateDiagram");
            }
            finally
            {
                // Nonzero only when a scope was opened and not yet committed. An error raised
                // before BeginUndoScope leaves 0 here, and nothing is cancelled.
                if (undoScope != 0)
                    VisioApp.EndUndoScope(undoScope, false);
            }
        }

        /// <summary>
        /// Centres the label horizontally, 0.5 in below the page top, and links it to recordset row
        /// 1, the table row left out of the server lists. Turning AutoSize back on afterwards lets
        /// the page grow to fit the drawing.
        /// </summary>
        private static void DropPageLabel(Microsoft.Office.Interop.Visio.DataRecordset dataSource, Microsoft.Office.Interop.Visio.Master systemCenterLabelMaster, Microsoft.Office.Interop.Visio.Page vsoPage)
        {
            // ResultIU reads the cells in internal units, inches, so the offsets below are in
            // inches as well.
            double pageWidth = vsoPage.PageSheet.get_Cells("PageWidth").ResultIU;
            double pageHeight = vsoPage.PageSheet.get_Cells("PageHeight").ResultIU;
            vsoPage.DropLinked(systemCenterLabelMaster, pageWidth / 2, pageHeight - (5.0 / 10), dataSource.ID,
                1, false);
            vsoPage.AutoSize = true;
        }
        /// <summary>
        /// Sets the horizontal step between server pins: the 10 in left after a 1 in margin on an
        /// 11 in page, shared evenly.
        /// </summary>
        private void CalculateSpacingX(int NumberOfMachinesPerRow)
        {

            try
            {
                // Zero would make the double division give infinity, so a fixed 0.6 in step is
                // used instead.
                if (NumberOfMachinesPerRow == 0)
                {
                    spacingForX = 0.6;
                }
                else
                {
                    int PageWidthInInches = 11;
                    double LeftMargin = 1.0;
                    spacingForX = (PageWidthInInches - LeftMargin) / NumberOfMachinesPerRow;
                }

            }
            catch (ThreadAbortException ex)
            {
                //Ignore the exception.
            }
            catch (vaCustomException exCustom)
            {
                exCustom.AddTrace(mClassName, "CalculateSpacingX");
                throw exCustom;
            }
            catch (Exception exin)
            {
                throw new vaCustomException(exin, mClassName, "CalculateSpacingX");
            }

        }

        /// <summary>
        /// Sets the vertical step between server rows by sharing 7.2 in evenly among the rows. For
        /// example, 4 rows give 1.8 in.
        /// </summary>
        private void CalculateSpacingY(int NumberOfRows)
        {

            try
            {
                // Zero would make the division give infinity, so a fixed 1.2 in step is used
                // instead.
                if (NumberOfRows == 0)
                {
                    spacingForY = 1.2;
                }
                else
                {
                    double PageHeightInInches = 7.2;
                    spacingForY = PageHeightInInches / NumberOfRows;
                }

            }
            catch (ThreadAbortException ex)
            {
                //Ignore the exception.
            }
            catch (vaCustomException exCustom)
            {
                exCustom.AddTrace(mClassName, "CalculateSpacingY");
                throw exCustom;
            }
            catch (Exception exin)
            {
                throw new vaCustomException(exin, mClassName, "CalculateSpacingY");
            }

        }

        /// <summary>
        /// Drops shapeCount server shapes left to right in rows that run downward from the top of
        /// the bar. Each one is linked to its recordset row, filled with shape data and connected
        /// to the bar.
        /// </summary>
        public void ConfigureMachineShapes(Microsoft.Office.Interop.Visio.Page vsoPage,
                Microsoft.Office.Interop.Visio.Master shapeMaster,
                int shapeCount,
                Microsoft.Office.Interop.Visio.Shape ethernetShape, double ethernetWidth, ArrayList[] servers,
                int beginCount, Microsoft.Office.Interop.Visio.DataRecordset dataSource, double ethernetPinY)
        {
            double MachineShapePinX = 0.9; // first machine pinx
            // For 7 servers (bar pin 5.625, length 4.0), the first row sits at 5.625 + 2 − 1.0625
            // = 6.5625, and the second at 4.7625.
            double MachineShapePinY = ethernetPinY + ethernetWidth / 2 - 1.0625; //first machine piny
            Microsoft.Office.Interop.Visio.Shape vsoShape = null;
            // The position along the bar's length where this row's connection points go. For a 4.0
            // in bar it is 3.4, then 1.6 for the next row.
            double YForEthernetConnector = ethernetWidth - 0.6;
            int systemCenterIndex = beginCount;

            try
            {
                for (int i = 0; i < shapeCount; i++)
                {
                    // With a 2.0 in step, X runs 0.9, 2.9, 4.9, 6.9, 8.9; the sixth would be 10.9,
                    // over 10.4, so a new row starts after five shapes.
                    if (MachineShapePinX > 10.4)
                    {
                        MachineShapePinX = 0.9; // first machine pinx
                        MachineShapePinY -= spacingForY; //first machine piny
                        YForEthernetConnector -= spacingForY;
                    }
                    // Once a row would fall below the page bottom, the loop stops, and the
                    // remaining servers are not drawn.
                    if (MachineShapePinY < 0)
                    {
                        break;
                    }
                    // The exact name is tested first because "SCCM-PATCHINFO" would also match the
                    // Contains test below.
                    if (dataSource.Name.Equals("SCCM-PATCHINFO"))
                    {
                        shapeMaster = VisioApp.Documents["StencilSCOMSCCM.vss"].Masters.get_ItemU("SCCM-PATCHINFO");
                        vsoShape = vsoPage.Drop(shapeMaster, MachineShapePinX, MachineShapePinY);
                    }
                    else if (dataSource.Name.Contains("SCCM"))
                    {
                        shapeMaster = VisioApp.Documents["StencilSCOMSCCM.vss"].Masters.get_ItemU("SCCM");
                        vsoShape = vsoPage.Drop(shapeMaster, MachineShapePinX, MachineShapePinY);
                    }
                    else
                    {
                        vsoShape = vsoPage.Drop(shapeMaster, MachineShapePinX, MachineShapePinY);
                    }
                    // Recordset row 1 is the table's first row, used by the label, so list index i
                    // (table row i + 1) maps to recordset row i + 2.
                    vsoShape.LinkToData(dataSource.ID, i + 2, true);
                    // SCCM sources get their data graphic adjusted on every shape; other sources
                    // only on the last shape, after the loop.
                    if (dataSource.Name.Contains("SCCM"))
                        CustomizeAutoGeneratedDataGraphic(vsoShape.DataGraphic, dataSource);

                    // Every server shape gets a fixed 0.4 × 0.5714 in size, whatever the master's
                    // own size is.
                    vsoShape.get_CellsSRC((short)Microsoft.Office.Interop.Visio.VisSectionIndices.visSectionObject, (short)Microsoft.Office.Interop.Visio.VisRowIndices.visRowXFormOut, (Int16)Microsoft.Office.Interop.Visio.VisCellIndices.visXFormWidth).FormulaU = "0.4 in";
                    vsoShape.get_CellsSRC((short)Microsoft.Office.Interop.Visio.VisSectionIndices.visSectionObject, (short)Microsoft.Office.Interop.Visio.VisRowIndices.visRowXFormOut, (Int16)Microsoft.Office.Interop.Visio.VisCellIndices.visXFormHeight).FormulaU = "0.5714 in";

                    // The master must define these shape data rows; a missing one makes the lookup
                    // fail, and the error is rethrown wrapped.
                    Microsoft.Office.Interop.Visio.Cell vsoCell = vsoShape.get_Cells("Prop.NetworkName.Value");
                    vsoCell.FormulaU = Utilities.StringToFormulaForString((string)(servers[0][i]));

                    vsoCell = vsoShape.get_Cells("Prop.IPAddress.Value");
                    vsoCell.FormulaU = Utilities.StringToFormulaForString((string)(servers[2][i]));

                    vsoCell = vsoShape.get_Cells("Prop.ProductDescription.Value");
                    vsoCell.FormulaU = Utilities.StringToFormulaForString((string)(servers[2][i]));

                    vsoCell = vsoShape.get_Cells("Prop.AssetNumber.Value");
                    vsoCell.FormulaU = Utilities.StringToFormulaForString((string)(servers[1][i]));

                    // Runs after sizing, so the glue attaches to the shape's final geometry.
                    AddDynamicConnector(vsoPage, ethernetShape, vsoShape, YForEthernetConnector);

                    MachineShapePinX += spacingForX;
                    systemCenterIndex++;

                    System.Windows.Forms.Application.DoEvents();
                    // The connector was dropped after the shape and so sits above it; this puts
                    // the server back on top.
                    vsoShape.BringToFront();
                }
                // Null when shapeCount is 0 or the first row already fell off the page, so there
                // is then no shape whose data graphic could be adjusted.
                if (vsoShape != null)
                    CustomizeAutoGeneratedDataGraphic(vsoShape.DataGraphic, dataSource);
            }
            catch (ThreadAbortException ex)
            {
                //Ignore the exception.
            }
            catch (vaCustomException exCustom)
            {
                exCustom.AddTrace(mClassName, "ConfigureMachineShapes");
                throw exCustom;
            }
            catch (Exception exin)
            {
                throw new vaCustomException(exin, mClassName, "ConfigureMachineShapes");
            }
        }

        /// <summary>
        /// The connector is dropped at the origin and positioned only through glue. Its begin point
        /// is glued to the server's PinX, which gives whole-shape glue, and its end point to a
        /// connection point added for it on the bar. Each call therefore adds one more point to the
        /// bar.
        /// </summary>
        private void AddDynamicConnector(Microsoft.Office.Interop.Visio.Page vsoPage, Microsoft.Office.Interop.Visio.Shape vsoEthernetShape, Microsoft.Office.Interop.Visio.Shape vsoServer, double connectorY)
        {
            try
            {
                Microsoft.Office.Interop.Visio.Shape connector;
                connector = vsoPage.Drop(VisioApp.ConnectorToolDataObject, 0, 0);

                Microsoft.Office.Interop.Visio.Cell vsoBeginArrow = connector.get_CellsSRC((short)Microsoft.Office.Interop.Visio.VisSectionIndices.visSectionObject, (short)Microsoft.Office.Interop.Visio.VisRowIndices.visRowXForm1D, (Int16)Microsoft.Office.Interop.Visio.VisCellIndices.vis1DBeginX);

                vsoBeginArrow.GlueTo(vsoServer.get_CellsSRC((short)Microsoft.Office.Interop.Visio.VisSectionIndices.visSectionObject, (short)Microsoft.Office.Interop.Visio.VisRowIndices.visRowXFormOut, (Int16)Microsoft.Office.Interop.Visio.VisCellIndices.visXFormPinX));

                Microsoft.Office.Interop.Visio.Cell vsoEndArrow = connector.get_CellsSRC((short)Microsoft.Office.Interop.Visio.VisSectionIndices.visSectionObject, (short)Microsoft.Office.Interop.Visio.VisRowIndices.visRowXForm1D, (Int16)Microsoft.Office.Interop.Visio.VisCellIndices.vis1DEndX);

                // Every server in a row passes the same connectorY, so that row's points sit at
                // one spot along the bar.
                Int16 rowIndexForConnection = AddConnectionPointToShape(vsoEthernetShape, connectorY);

                vsoEndArrow.GlueTo(vsoEthernetShape.get_CellsSRC((short)Microsoft.Office.Interop.Visio.VisSectionIndices.visSectionConnectionPts,
                    rowIndexForConnection, (Int16)Microsoft.Office.Interop.Visio.VisCellIndices.visX));
            }
            catch (ThreadAbortException ex)
            {
                //Ignore the exception.
            }
            catch (vaCustomException exCustom)
            {
                exCustom.AddTrace(mClassName, "AddDynamicConnector");
                throw exCustom;
            }
            catch (Exception exin)
            {
                throw new vaCustomException(exin, mClassName, "AddDynamicConnector");
            }
        }

        // Previous Code
        private void AddEthernetConnectors(Microsoft.Office.Interop.Visio.Page vsoPage, int shapesCount)
        {
            Microsoft.Office.Interop.Visio.Window vsoWindow;
            vsoWindow = VisioApp.ActiveWindow;
            Microsoft.Office.Interop.Visio.Document vsoDocument;
            vsoDocument = VisioApp.ActiveDocument;

            Microsoft.Office.Interop.Visio.Master vsoEthernetMaster;
            vsoEthernetMaster = VisioApp.Documents["StencilSCOMSCCM.vss"].Masters.get_ItemU(EthernetMasterName);

            int count = 0;
            int rows = 0;
            int modRows = 0;
            int endShapes = 0;

            double connectorX = 0.45;
            double connectorBeginY = 7.6;
            double connectorEndX = 10.4;
            double connectorEndY = connectorBeginY;
            double yForConnector = 0;

            count = shapesCount;
            try
            {
                vsoWindow.Page = vsoPage;
            }
            catch (Exception)
            {
            }
            const int ShapesPerRow = 7;
            const int RowsPerPage = 6;
            const double RowSpacing = 1.2;
            double ethernetPinY = 4.4;
            string ethernetLengthFormula = "7.6 in";
            double ethernetLength = 7.6;
            rows = count / ShapesPerRow;
            modRows = count % ShapesPerRow;
            if (modRows != 0)
                rows++;
            if (rows == 1)
            {
                endShapes = count;
            }
            else
            {
                endShapes = count - ShapesPerRow * (rows - 1);
            }
            ethernetPinY += (RowsPerPage - rows) * 0.6;
            ethernetLength = 7.6 - (RowsPerPage - rows) * RowSpacing;
            ethernetLengthFormula = ethernetLength + " in";
            yForConnector = ethernetLength - 0.6;
            Microsoft.Office.Interop.Visio.Shape vsoEthernetShape;
            vsoEthernetShape = vsoPage.Drop(vsoEthernetMaster, 0.35, ethernetPinY);
            vsoEthernetShape.get_CellsSRC((short)Microsoft.Office.Interop.Visio.VisSectionIndices.visSectionObject,
                (short)Microsoft.Office.Interop.Visio.VisRowIndices.visRowXFormOut, (Int16)Microsoft.Office.Interop.Visio.VisCellIndices.visXFormAngle).FormulaU = "90 deg";
            vsoEthernetShape.get_CellsSRC((short)Microsoft.Office.Interop.Visio.VisSectionIndices.visSectionObject,
                (short)Microsoft.Office.Interop.Visio.VisRowIndices.visRowXFormOut, (Int16)Microsoft.Office.Interop.Visio.VisCellIndices.visXFormWidth).FormulaU = ethernetLengthFormula;
            connectorX = 0.45;
            connectorBeginY = 7.6;
            connectorEndX = 10.4;
            connectorEndY = connectorBeginY;
            for (int i = 1; i <= rows; i++)
            {
                if (i == rows)
                {
                    connectorEndX -= (ShapesPerRow - endShapes) * 1.6;
                    connectShapeWithDynamicGlueAndConnector(vsoEthernetShape, yForConnector, connectorX, connectorBeginY, connectorEndX, connectorEndY);
                }
                else
                {
                    connectShapeWithDynamicGlueAndConnector(vsoEthernetShape, yForConnector, connectorX, connectorBeginY, connectorEndX, connectorEndY);
                    connectorBeginY -= RowSpacing;
                    yForConnector -= RowSpacing;
                    connectorEndY = connectorBeginY;
                }
            }
            System.Windows.Forms.Application.DoEvents();
        }

        private void connectShapeWithDynamicGlueAndConnector(Microsoft.Office.Interop.Visio.Shape shapeTo, double connectorY, double connectorBeginX, double connectorBeginY, double connectorEndX, double connectorEndY)
        {
            Microsoft.Office.Interop.Visio.Cell vsoBeginArrow;
            Microsoft.Office.Interop.Visio.Cell vsoEndArrow;
            Microsoft.Office.Interop.Visio.Page vsoPage = shapeTo.ContainingPage;

            try
            {
                Microsoft.Office.Interop.Visio.Shape connector;
                connector = vsoPage.Drop(VisioApp.ConnectorToolDataObject, connectorBeginX, connectorBeginY);

                Microsoft.Office.Interop.Visio.Cell vsoFromSide = connector.get_CellsSRC((short)Microsoft.Office.Interop.Visio.VisSectionIndices.visSectionObject,
                                                                                               (short)Microsoft.Office.Interop.Visio.VisRowIndices.visRowShapeLayout, (Int16)Microsoft.Office.Interop.Visio.VisCellIndices.visSLOLineRouteExt);

                vsoFromSide.FormulaU = "1";

                Microsoft.Office.Interop.Visio.Cell vsoFromDirection = connector.get_CellsSRC((short)Microsoft.Office.Interop.Visio.VisSectionIndices.visSectionObject,
                                                                                         (short)Microsoft.Office.Interop.Visio.VisRowIndices.visRowShapeLayout, (Int16)Microsoft.Office.Interop.Visio.VisCellIndices.visSLORouteStyle);
                vsoFromDirection.FormulaU = "16";

                // set the begin arrow, end arrow to some location
                vsoBeginArrow = connector.get_CellsSRC((short)Microsoft.Office.Interop.Visio.VisSectionIndices.visSectionObject, (short)Microsoft.Office.Interop.Visio.VisRowIndices.visRowXForm1D, (Int16)Microsoft.Office.Interop.Visio.VisCellIndices.vis1DBeginX);
                vsoBeginArrow.FormulaForceU = Convert.ToString(connectorBeginX, CultureInfo.InvariantCulture);

                Microsoft.Office.Interop.Visio.Cell vsoBeginArrowY = connector.get_CellsSRC((short)Microsoft.Office.Interop.Visio.VisSectionIndices.visSectionObject, (short)Microsoft.Office.Interop.Visio.VisRowIndices.visRowXForm1D, (Int16)Microsoft.Office.Interop.Visio.VisCellIndices.vis1DBeginY);
                vsoBeginArrowY.FormulaForceU = Convert.ToString(connectorBeginY, CultureInfo.InvariantCulture);

                vsoEndArrow = connector.get_CellsSRC((short)Microsoft.Office.Interop.Visio.VisSectionIndices.visSectionObject, (short)Microsoft.Office.Interop.Visio.VisRowIndices.visRowXForm1D, (Int16)Microsoft.Office.Interop.Visio.VisCellIndices.vis1DEndX);
                vsoEndArrow.FormulaForceU = Convert.ToString(connectorEndX, CultureInfo.InvariantCulture);

                Microsoft.Office.Interop.Visio.Cell vsoEndArrowY = connector.get_CellsSRC((short)Microsoft.Office.Interop.Visio.VisSectionIndices.visSectionObject, (short)Microsoft.Office.Interop.Visio.VisRowIndices.visRowXForm1D, (Int16)Microsoft.Office.Interop.Visio.VisCellIndices.vis1DEndY);
                vsoEndArrowY.FormulaForceU = Convert.ToString(connectorEndY, CultureInfo.InvariantCulture);

                //make the cell to be glued to or some location;
                if (shapeTo.Master != null && shapeTo.Master.Name == ServerMasterName)
                {
                    vsoEndArrow.GlueTo(shapeTo.get_CellsSRC((short)Microsoft.Office.Interop.Visio.VisSectionIndices.visSectionObject,
                        (short)Microsoft.Office.Interop.Visio.VisRowIndices.visRowXFormOut, (Int16)Microsoft.Office.Interop.Visio.VisCellIndices.visXFormPinX));
                }

                if (shapeTo.Master != null && shapeTo.Master.Name == EthernetMasterName)
                {
                    Int16 rowIndexForConnection = AddConnectionPointToShape(shapeTo, connectorY);

                    //make the cell to be glued to or some location;
                    vsoBeginArrow.GlueTo(shapeTo.get_CellsSRC((short)Microsoft.Office.Interop.Visio.VisSectionIndices.visSectionConnectionPts,
                        rowIndexForConnection, (Int16)Microsoft.Office.Interop.Visio.VisCellIndices.visX));
                }
            }
            catch (ThreadAbortException ex)
            {
                //Ignore the exception.
            }
            catch (vaCustomException exCustom)
            {
                exCustom.AddTrace(mClassName, "connectShapeWithDynamicGlueAndConnector");
                throw exCustom;
            }
            catch (Exception exin)
            {
                throw new vaCustomException(exin, mClassName, "connectShapeWithDynamicGlueAndConnector");
            }

        }

        /// <summary>
        /// Appends a connection point to the shape at X = connectorY and Y = half the height, then
        /// returns the new row index so the caller can glue to that row's X cell.
        /// </summary>
        private static Int16 AddConnectionPointToShape(Microsoft.Office.Interop.Visio.Shape shape, double connectorY)
        {
            // visExistsAnywhere also counts a section inherited from the master, in which case no
            // local section is added.
            bool exist = Convert.ToBoolean(shape.get_SectionExists((short)Microsoft.Office.Interop.Visio.VisSectionIndices.visSectionConnectionPts, (short)Microsoft.Office.Interop.Visio.VisExistsFlags.visExistsAnywhere));
            Int16 rowIndexForConnection = -1;
            try
            {
                if (!exist)
                {
                    shape.AddSection((Int16)Microsoft.Office.Interop.Visio.VisSectionIndices.visSectionConnectionPts);
                }

                // visRowLast appends after any existing points, so earlier glue targets keep their
                // row indexes.
                rowIndexForConnection = shape.AddRow((short)Microsoft.Office.Interop.Visio.VisSectionIndices.visSectionConnectionPts,
                    (short)Microsoft.Office.Interop.Visio.VisRowIndices.visRowLast, (short)Microsoft.Office.Interop.Visio.VisRowTags.visTagDefault);

                shape.get_CellsSRC((short)Microsoft.Office.Interop.Visio.VisSectionIndices.visSectionConnectionPts, rowIndexForConnection, (Int16)Microsoft.Office.Interop.Visio.VisCellIndices.visX).FormulaU = Convert.ToString(connectorY, CultureInfo.InvariantCulture);
                // The point sits on the shape's centre line across its height; only its position
                // along the width changes from call to call.
                shape.get_CellsSRC((short)Microsoft.Office.Interop.Visio.VisSectionIndices.visSectionConnectionPts, rowIndexForConnection, (Int16)Microsoft.Office.Interop.Visio.VisCellIndices.visY).FormulaU = "Height*0.5";
            }
            catch (ThreadAbortException tex)
            {

            }
            catch (vaCustomException exCustom)
            {
                exCustom.AddTrace(mClassName, "AddConnectionPointToShape");
                throw exCustom;
            }
            catch (Exception exin)
            {
                throw new vaCustomException(exin, mClassName, "AddConnectionPointToShape");
            }
            // If the thread-abort catch runs before AddRow returns, the initial −1 is what the
            // caller receives.
            return rowIndexForConnection;
        }

        //This is a workaround for a bug in VISIO CP that will fail to display the shape data for
        //masters.
        public static void CustomizeAutoGeneratedDataGraphic(Microsoft.Office.Interop.Visio.Master targetDataGraphic,
            Microsoft.Office.Interop.Visio.DataRecordset dataSource)
        {
            // Stays null until Open succeeds, so the catch block can tell whether there is an edit
            // copy to close.
            Microsoft.Office.Interop.Visio.Master editMaster = null;

            try
            {
                // Open returns an editable copy of the data graphic master; the changes below take
                // effect on the original only when Close is called.
                editMaster = targetDataGraphic.Open();

                editMaster.DataGraphicHidesText = true;
                editMaster.DataGraphicHidden = true;
                editMaster.DataGraphicShowBorder = true;
                editMaster.DataGraphicHorizontalPosition = Microsoft.Office.Interop.Visio.VisGraphicPositionHorizontal.visGPHFarRight;
                editMaster.DataGraphicVerticalPosition = Microsoft.Office.Interop.Visio.VisGraphicPositionVertical.visGPVMiddle;
                // Visio collections are 1-based, so this takes the first data column and its
                // display name becomes the first graphic item's expression.
                editMaster.GraphicItems[1].SetExpression(Microsoft.Office.Interop.Visio.VisGraphicField.visGraphicExpression, dataSource.DataColumns[1].DisplayName);

                editMaster.Close();
            }
            catch (Exception ex)
            {
                // The error is not rethrown: the edit copy is closed and the callers carry on
                // without any exception.
                if (editMaster != null)
                    editMaster.Close();
            }
        }

        #endregion
    }
}
