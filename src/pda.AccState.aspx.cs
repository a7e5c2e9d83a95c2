/*
 * Shows an account statement on a small-screen page. Query parameter varn is used as the link for
 * the stored procedures. When parameter v holds three comma-separated numbers, the page looks up
 * the account with Select_Dict_Account. It then runs AccStateShow for the end date shown in tbDate
 * and renders the returned rows as an HTML table with a totals row in the DOC placeholder. At the
 * end, varn is written into a script in the page head. Any error in this work is rethrown as one
 * exception with a generic message.
 */
using System;
using System.Data;

namespace Allabex.Web.ArmRuk
{
	public class pda_AccState : System.Web.UI.Page
	{
    protected System.Web.UI.HtmlControls.HtmlForm Form1;
    protected System.Web.UI.WebControls.TextBox tbDate;
    protected System.Web.UI.WebControls.TextBox tbAccount;
    protected System.Web.UI.WebControls.Label AccName;
    protected System.Web.UI.WebControls.PlaceHolder DOC;
    protected System.Web.UI.WebControls.HyperLink hlBack;

    private long varn;

		protected void Page_Load(object sender, System.EventArgs e)
		{
		  Base.CheckConnection();
			try
			{
        varn = Convert.ToInt64(Request.QueryString["varn"]);
			  // The statement's end date is later converted back from this text, so the date set
			  // here on each load is the one queried.
			  tbDate.Text = CustomDateTime.ConvertToDMYP(UserSqlDates.Instance.Current, CustomDateTime.DF.YMD);


				if (Request.QueryString["v"] != null)
				{
					// Expected form is "account,x,corr". For example, "15,7,42" gives acc 15 and
					// corr 42. The middle value is never read.
					string[] arr = Request.QueryString["v"].Split(new char[]{','});

					if (arr.Length != 3)
						throw new Exception("Словарь вернул некорректное значение");
					

					long acc = Convert.ToInt64(arr[0]);
					long corr = Convert.ToInt64(arr[2]);
					
					// acc becomes @nLink, varn is passed to ReferSelect, and corr filters t.corr.
					// Doubled single quotes are the escaping needed inside the SQL string
					// literals. key_fld builds "account-corr" text.
					string strSQLRead = String.Format(@"EXECUTE [dbo].[Select_Dict_Account] @nMode = 0, @nLink = {0}, @cCode = Null, @cSearch = '', @cFields = 'key_fld = LTrim(Str(a.link)) + ''-'' + LTrim(Str(c.link))', @cFrom = 'INNER JOIN [dbo].[T_Corr_Dict] tcd ON (tcd.[corr] = c.[link])
                        INNER JOIN [dbo].[T_Acc_Dict] tad ON (tad.[account] = a.[link])
                        INNER JOIN [dbo].[ReferSelect]({1}, ''DICTIONARY_ACCOUNT_TYPE'', Null) atp ON (atp.[record] = tad.[account_dict])
                        INNER JOIN [dbo].[ReferSelect]({1}, ''DICTIONARY_CORR_TYPE'', Null) ctp ON (ctp.[record] = tcd.[corr_dict])
                        ', @cWhere = ' a.state = 1 AND t.corr={2} ', @cInto = '', @GroupAccount = 0, @SumKindCode = Null", acc, varn, corr);
				
					DataSet dsFields = SqlCommon.ExecuteDataSet(strSQLRead);
					if (dsFields != null && dsFields.Tables.Count > 0 && dsFields.Tables[0].Rows.Count > 0)
					{

                        tbAccount.Text = dsFields.Tables[0].Rows[0]["CACCOUNT"].ToString();
						// A DBNull column becomes the literal text NULL and any other value
						// becomes its integer text. This lets each value be placed unquoted into
						// the INSERT of the next batch.
						string bAccount = (dsFields.Tables[0].Rows[0]["BACCOUNT"] == System.DBNull.Value) ? "NULL" : Convert.ToInt64(dsFields.Tables[0].Rows[0]["BACCOUNT"]).ToString();
						string account = (dsFields.Tables[0].Rows[0]["ACCOUNT"] == System.DBNull.Value) ? "NULL" : Convert.ToInt64(dsFields.Tables[0].Rows[0]["ACCOUNT"]).ToString();
						string corrValue = (dsFields.Tables[0].Rows[0]["CORR"] == System.DBNull.Value) ? "NULL" : Convert.ToInt64(dsFields.Tables[0].Rows[0]["CORR"]).ToString();
						
						AccName.Text = System.Web.HttpUtility.HtmlEncode(dsFields.Tables[0].Rows[0]["CORR_SNAME"].ToString());

						#region Формируем ведомость из потоков

						// One batch with an order that matters. It creates a new GUID, inserts a
						// control row with that RID, and runs AccStateShow for that RID and end
						// date. The control row is deleted only after that call has read it. A
						// second AccStateShow call with only @nLink returns the field
						// descriptions.
						string strSQLStateShow = @"
                        declare @RID uniqueidentifier set @RID=newid()
                        
                        INSERT [dbo].[Sys_Control_Corr_Acc](RID,account,baccount,corr)
                            select @RID,{1},{2},{3}

                        EXECUTE [dbo].[AccStateShow] @RID = @RID,
                            @nLink = {0}, @cEndDate = '{4}'

                        DELETE FROM [dbo].[Sys_Control_Corr_Acc] WHERE [rid] =
                            @RID

                        -- Поля
                        EXECUTE [dbo].[AccStateShow] @nLink = {0}
                    ";
						// The placeholders are {0} varn, {1} account, {2} baccount, {3} corr and
						// {4} the tbDate text converted from DMYP to YMD.
						strSQLStateShow = String.Format(strSQLStateShow, varn, account, bAccount, corrValue, CustomDateTime.ConvertToYMD(tbDate.Text,CustomDateTime.DF.DMYP));
						dsFields = SqlCommon.ExecuteDataSet(strSQLStateShow);

						DataTable dt = null;
						DataTable dtFields = null;
						// The layout depends on the number of result sets. With exactly three,
						// data comes first and fields second. With more than three, fields come
						// first and data second. Any other count leaves dtFields null and nothing
						// is rendered.
						if (dsFields!= null && dsFields.Tables.Count == 3)
						{
							dt = dsFields.Tables[0];     
							dtFields = dsFields.Tables[1];
						}
						else if (dsFields != null && dsFields.Tables.Count > 3)
						{
							dt = dsFields.Tables[1];     
							dtFields = dsFields.Tables[0];
						}

						if (dtFields != null && dtFields.Rows.Count > 0)
						{
							string str = "<table class=\"dict\" cellspacing=\"0\">";

							str += "<tr>";
							foreach (DataRow drField in dtFields.Rows)
							{
								// Fields whose field_data is "checked" are skipped here, in the
								// body and in the totals, so header and data columns stay aligned.
								if ("checked".CompareTo(drField["field_data"]) != 0)
									str += "<th class=\"row0\">" + System.Web.HttpUtility.HtmlEncode(drField["title"].ToString()) + "</th>";
							}
							str += "</tr>";

							// A detached row with dt's schema, never added to dt, used only to
							// accumulate totals. Every field_data value, "checked" included, must
							// name a column of dt, or the indexer throws.
							DataRow dtSummary = dt.NewRow();
							foreach (DataRow drField in dtFields.Rows)
								dtSummary[drField["field_data"].ToString()] = 0;

							// Toggles 1, 0, 1 … so body rows alternate between the row1 and row0
							// classes.
							int even = 1;
							foreach (DataRow drState in dt.Rows)
							{
								str += string.Format("<tr class=\"row{0}\">",even);
								even = 1 - even;

								foreach (DataRow drField in dtFields.Rows)
								{
									if ("checked".CompareTo(drField["field_data"]) != 0)
									{
										string fieldValue = drState[drField["field_data"].ToString()].ToString();
										string inputMask = drField["input_mask"].ToString();
										// A non-empty input_mask marks a numeric column. The value
										// is added to the total and shown with group separators
										// and two decimals: 1234.5 becomes "1,234.50" under an
										// invariant-style culture. An empty cell counts as 0 but
										// is shown blank.
										if (!string.IsNullOrEmpty(inputMask))
										{
											double val = fieldValue == "" ? 0 : Convert.ToDouble(fieldValue);
											dtSummary[drField["field_data"].ToString()] = val + Convert.ToDouble(dtSummary[drField["field_data"].ToString()]);
											fieldValue = fieldValue == "" ? "" : val.ToString("#,0.00");
											str += string.Format("<td style=\"text-align:right\">{0}</td>", string.IsNullOrEmpty(fieldValue) ? "&nbsp;" : fieldValue);
										}
										else
										{
											// Text values are HTML-encoded, and an empty value
											// becomes a non-breaking space so the cell keeps its
											// border.
											str += string.Format("<td>{0}</td>", string.IsNullOrEmpty(fieldValue) ? "&nbsp;" : System.Web.HttpUtility.HtmlEncode(fieldValue));
										}
									}
								}
								str += "</tr>";
							}
					
							// Totals row: numeric columns show the sum from dtSummary, and text
							// columns show an empty cell.
							str += "<tr class=\"row_sum\">";
							// подсчет итоговых сумм
							foreach (DataRow drField in dtFields.Rows)
							{
								if ("checked".CompareTo(drField["field_data"]) != 0)
								{
									string inputMask = drField["input_mask"].ToString();
									if (!string.IsNullOrEmpty(inputMask))
									{
										double val = Convert.ToDouble(dtSummary[drField["field_data"].ToString()]);
										string fieldValue = val.ToString("#,0.00");
										str += string.Format("<td style=\"text-align:right\">{0}</td>", string.IsNullOrEmpty(fieldValue) ? "&nbsp;" : fieldValue);
									}
									else
									{
										str += "<td>&nbsp;</td>";
									}
								}
							}
							str += "</tr>";

							str += "</table>";
				
							DOC.Controls.Add(new System.Web.UI.LiteralControl(str));
						}
						#endregion
					}
				}
			}
			catch(Exception ex)
			{
				// Wraps any failure above, including parse errors and SQL errors, with the
				// original message appended. The original exception is not kept as the inner
				// exception.
				throw new Exception("Некорректные входные параметры.\r\n" + ex.Message);
			}
			
			// Reached only when no exception was thrown. It exposes varn as a global JavaScript
			// variable in the page head.
			this.Page.Header.Controls.Add(new System.Web.UI.LiteralControl("<script>var varn=" + varn + ";</script>"));
		}
	}
}
