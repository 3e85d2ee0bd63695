/*
 * Lets a user open a saved simulation, browse and edit its public fields, and write the result to
 * a new file. Loading deserializes into simData, and MakeTree then walks it by reflection. Each
 * editable node gets a Tag of ObjectInfo, which holds the owning object plus the FieldInfo.
 * Selecting a tagged node puts a ValueEditor for that field in the right panel, so the edit lands
 * on the owner object. Owners of struct type are boxed copies, so CreateNode also queues
 * writeBacks, which SaveBinary runs before serializing.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

using RenviRen.Serialization;

namespace Signals_Basic.SaveEditor.Forms
{
	public class SaveEditor : Form
	{
		private System.ComponentModel.IContainer components;
		private OpenFileDialog openBinaryDialog;
		private Button button1;
		private Button button2;
		private SaveFileDialog saveDialog;
		private TreeView tree;
		private SplitContainer splitContainer;
		private Panel editPanel;
		private Button loadButton;
		private Button saveButton;

		/// <summary>
		/// Control that had focus when the mouse went down on the split container; it is restored
		/// and cleared on mouse up.
		/// </summary>
		private Control focused;

		/// <summary>
		/// Loaded save data, null until a load succeeds; it is the tree's root and what SaveBinary
		/// writes.
		/// </summary>
		private SimLoadSave simData;

		/// <summary>
		/// The tree's values of struct type are boxed copies, so edits to their fields reach the
		/// save only when SaveBinary runs these, inner values before the ones holding them.
		/// </summary>
		private readonly List<Action> writeBacks = new List<Action>();

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Save As starts disabled and is enabled by LoadBinary once data exists.
		/// </summary>
		private void InitializeComponent()
		{
			this.openBinaryDialog = new System.Windows.Forms.OpenFileDialog();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.saveDialog = new System.Windows.Forms.SaveFileDialog();
			this.tree = new System.Windows.Forms.TreeView();
			this.splitContainer = new System.Windows.Forms.SplitContainer();
			this.editPanel = new System.Windows.Forms.Panel();
			this.loadButton = new System.Windows.Forms.Button();
			this.saveButton = new System.Windows.Forms.Button();
			this.splitContainer.Panel1.SuspendLayout();
			this.splitContainer.Panel2.SuspendLayout();
			this.splitContainer.SuspendLayout();
			this.SuspendLayout();
			//
			// button1
			//
			this.button1.Location = new System.Drawing.Point(12, 12);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(125, 38);
			this.button1.TabIndex = 0;
			this.button1.Text = "Export";
			this.button1.UseVisualStyleBackColor = true;
			//
			// button2
			//
			this.button2.Location = new System.Drawing.Point(161, 12);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(125, 38);
			this.button2.TabIndex = 1;
			this.button2.Text = "Import";
			this.button2.UseVisualStyleBackColor = true;
			//
			// tree
			//
			this.tree.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tree.Location = new System.Drawing.Point(0, 0);
			this.tree.Name = "tree";
			this.tree.Size = new System.Drawing.Size(237, 458);
			this.tree.TabIndex = 0;
			this.tree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tree_AfterSelect);
			this.tree.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.tree_BeforeSelect);
			//
			// splitContainer
			//
			this.splitContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			| System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.splitContainer.Location = new System.Drawing.Point(0, 32);
			this.splitContainer.Name = "splitContainer";
			//
			// splitContainer.Panel1
			//
			this.splitContainer.Panel1.Controls.Add(this.tree);
			//
			// splitContainer.Panel2
			//
			this.splitContainer.Panel2.Controls.Add(this.editPanel);
			this.splitContainer.Size = new System.Drawing.Size(538, 458);
			this.splitContainer.SplitterDistance = 237;
			this.splitContainer.TabIndex = 1;
			this.splitContainer.MouseDown += new System.Windows.Forms.MouseEventHandler(this.splitContainer_MouseDown);
			this.splitContainer.MouseUp += new System.Windows.Forms.MouseEventHandler(this.splitContainer_MouseUp);
			//
			// editPanel
			//
			this.editPanel.BackColor = System.Drawing.SystemColors.Control;
			this.editPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.editPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.editPanel.Location = new System.Drawing.Point(0, 0);
			this.editPanel.Name = "editPanel";
			this.editPanel.Size = new System.Drawing.Size(297, 458);
			this.editPanel.TabIndex = 0;
			//
			// loadButton
			//
			this.loadButton.Location = new System.Drawing.Point(4, 4);
			this.loadButton.Name = "loadButton";
			this.loadButton.Size = new System.Drawing.Size(75, 23);
			this.loadButton.TabIndex = 2;
			this.loadButton.Text = "Load...";
			this.loadButton.UseVisualStyleBackColor = true;
			this.loadButton.Click += new System.EventHandler(this.button3_Click);
			//
			// saveButton
			//
			this.saveButton.Enabled = false;
			this.saveButton.Location = new System.Drawing.Point(85, 4);
			this.saveButton.Name = "saveButton";
			this.saveButton.Size = new System.Drawing.Size(75, 23);
			this.saveButton.TabIndex = 3;
			this.saveButton.Text = "Save As...";
			this.saveButton.UseVisualStyleBackColor = true;
			this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
			//
			// SaveEditor
			//
			this.ClientSize = new System.Drawing.Size(538, 491);
			this.Controls.Add(this.saveButton);
			this.Controls.Add(this.loadButton);
			this.Controls.Add(this.splitContainer);
			this.Name = "SaveEditor";
			this.ShowIcon = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.splitContainer.Panel1.ResumeLayout(false);
			this.splitContainer.Panel2.ResumeLayout(false);
			this.splitContainer.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		public SaveEditor()
		{
			this.InitializeComponent();
		}

		private void MakeTree()
		{
			if (this.simData != null)
			{
				this.tree.Nodes.Clear();
				// The old write-backs point into the previous data, so they are dropped along with
				// its nodes.
				this.writeBacks.Clear();
				Type type = this.simData.GetType();
				// Top-level nodes get no preset Tag, so at this level only fields that CreateNode
				// tags are editable.
				FieldInfo[] types = type.GetFields();

				foreach (FieldInfo itemInfo in types)
				{
					TreeNode node = new TreeNode(itemInfo.Name);
					this.CreateNode(itemInfo, node, this.simData);
					this.tree.Nodes.Add(node);
				}
			}
		}

		/// <summary>
		/// Tags the node for values it can edit directly (DateTime, int, short, float, double,
		/// bool, string, Point, Size). Sequential-layout types, List, SerializableDictionary and
		/// Queue values are expanded into child nodes instead, and types matching none of these get
		/// neither a tag nor children.
		/// </summary>
		private void CreateNode(FieldInfo f, TreeNode node, object reference)
		{
			object obj = f.GetValue(reference);
			if (obj != null)
			{
				Type objType = obj.GetType();
				if (obj is DateTime)
				{
					node.Tag = new ObjectInfo(reference, f);
				}
				else
				{
					if (obj is int)
					{
						node.Tag = new ObjectInfo(reference, f);
					}
					else
					{
						if (obj is short)
						{
							node.Tag = new ObjectInfo(reference, f);
						}
						else
						{
							if (obj is float)
							{
								node.Tag = new ObjectInfo(reference, f);
							}
							else
							{
								if (obj is double)
								{
									node.Tag = new ObjectInfo(reference, f);
								}
								else
								{
									if (obj is bool)
									{
										node.Tag = new ObjectInfo(reference, f);
									}
									else
									{
										if (obj is string)
										{
											node.Tag = new ObjectInfo(reference, f);
										}
										else
										{
											if (obj is System.Drawing.Point)
											{
												node.Tag = new ObjectInfo(reference, f);
											}
											else
											{
												if (obj is System.Drawing.Size)
												{
													node.Tag = new ObjectInfo(reference, f);
												}
												else
												{
													// C# structs are sequential by default, so this
													// branch takes structs and expands their public
													// fields against the boxed copy obj.
													if (objType.IsLayoutSequential)
													{
														Type t = obj.GetType();
														FieldInfo[] tInfo = t.GetFields();
														foreach (FieldInfo tInfoItem in tInfo)
														{
															TreeNode tNode = new TreeNode(tInfoItem.Name);
															object tobj = tInfoItem.GetValue(obj);
															// The preset tag keeps every child selectable even
															// when the recursive call sets none, such as for a
															// nested struct or a null non-string field.
															tNode.Tag = new ObjectInfo(obj, tInfoItem);
															this.CreateNode(tInfoItem, tNode, obj);
															node.Nodes.Add(tNode);
														}
														// This is added after the recursion, so the
														// children's write-backs run first. For a struct
														// holding a struct, the inner box is stored into the
														// outer box, and then the outer box into reference.
														this.writeBacks.Add(() => f.SetValue(reference, obj));
													}
													else
													{
														System.Collections.IEnumerable myEnumerable;
														// Matched by type name, so any generic List instance
														// such as List`1 lands here.
														if (objType.Name.StartsWith("List"))
														{
															myEnumerable = obj as System.Collections.IEnumerable;
															int index = 0;

															foreach (object blahObj in myEnumerable)
															{
																// Copied for each element so each closure keeps its
																// own position: the first element writes back to
																// index 0, the second to 1.
																int i = index++;
																FieldInfo[] fields = blahObj.GetType().GetFields();
																FieldInfo suitable = this.SuitableName(fields);
																TreeNode tNode = new TreeNode(FieldName(suitable, blahObj));
																foreach (FieldInfo field in fields)
																{
																	TreeNode tNode2 = new TreeNode(field.Name);
																	object fieldValue = field.GetValue(blahObj);
																	tNode2.Tag = new ObjectInfo(blahObj, field);
																	this.CreateNode(field, tNode2, blahObj);
																	tNode.Nodes.Add(tNode2);
																}

																node.Nodes.Add(tNode);
																// Puts the element, possibly an edited boxed struct,
																// back at its position.
																this.writeBacks.Add(() => ((System.Collections.IList)obj)[i] = blahObj);
															}
														}
														else
														{
															if (objType.Name.StartsWith("SerializableDictionary"))
															{
																myEnumerable = obj as System.Collections.IEnumerable;
																// Entries are listed like list elements, but no
																// write-back is queued for them.
																foreach (object blahObj in myEnumerable)
																{
																	FieldInfo[] fields = blahObj.GetType().GetFields();
																	FieldInfo suitable = this.SuitableName(fields);
																	TreeNode tNode = new TreeNode(FieldName(suitable, blahObj));
																	foreach (FieldInfo field in fields)
																	{
																		TreeNode tNode2 = new TreeNode(field.Name);
																		object fieldValue = field.GetValue(blahObj);
																		tNode2.Tag = new ObjectInfo(blahObj, field);
																		this.CreateNode(field, tNode2, blahObj);
																		tNode.Nodes.Add(tNode2);
																	}
																	node.Nodes.Add(tNode);
																}
															}
															else
															{
																if (objType.Name.StartsWith("Queue"))
																{
																	myEnumerable = obj as System.Collections.IEnumerable;
																	// Items are kept in dequeue order so the refill
																	// below restores the same order.
																	List<object> items = new List<object>();
																	foreach (object blahObj in myEnumerable)
																	{
																		items.Add(blahObj);
																		FieldInfo[] fields = blahObj.GetType().GetFields();
																		FieldInfo suitable = this.SuitableName(fields);
																		TreeNode tNode = new TreeNode(FieldName(suitable, blahObj));
																		foreach (FieldInfo field in fields)
																		{
																			TreeNode tNode2 = new TreeNode(field.Name);
																			object fieldValue = field.GetValue(blahObj);
																			tNode2.Tag = new ObjectInfo(blahObj, field);
																			this.CreateNode(field, tNode2, blahObj);
																			tNode.Nodes.Add(tNode2);
																		}
																		node.Nodes.Add(tNode);
																	}
																	// A queue has no setter by position, so it is refilled in order.
																	this.writeBacks.Add(() =>
																	{
																		objType.GetMethod("Clear").Invoke(obj, null);
																		foreach (object item in items)
																		{
																			objType.GetMethod("Enqueue").Invoke(obj, new object[] { item });
																		}
																	});
																}
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			else
			{
				// A null string field is still tagged so a value can be entered; other null fields
				// get no tag here.
				if (f.FieldType.Name == "String")
				{
					node.Tag = new ObjectInfo(reference, f);
				}
			}
		}

		/// <summary>
		/// Labels an element with the chosen field's text, or with the element's own ToString when
		/// no field was chosen or its value is null; an element whose Name field holds "Yard" shows
		/// as Yard.
		/// </summary>
		private static string FieldName(FieldInfo field, object obj)
		{
			if (field != null)
			{
				object value = field.GetValue(obj);
				if (value != null)
				{
					return value.ToString();
				}
			}
			return obj.ToString();
		}

		/// <summary>
		/// Tries the names in a fixed order with exact, case-sensitive matches, so Name wins over
		/// ID when both exist. Returns null when none match.
		/// </summary>
		private FieldInfo SuitableName(FieldInfo[] fields)
		{
			List<FieldInfo> lfi = new List<FieldInfo>(fields);
			FieldInfo fi = this.FieldExists(lfi, "Name");
			if (fi != null)
			{
				return fi;
			}

			fi = this.FieldExists(lfi, "Description");
			if (fi != null)
			{
				return fi;
			}

			fi = this.FieldExists(lfi, "name");
			if (fi != null)
			{
				return fi;
			}

			fi = this.FieldExists(lfi, "description");
			if (fi != null)
			{
				return fi;
			}

			fi = this.FieldExists(lfi, "train_id");
			if (fi != null)
			{
				return fi;
			}

			fi = this.FieldExists(lfi, "track");
			if (fi != null)
			{
				return fi;
			}

			fi = this.FieldExists(lfi, "ID");
			if (fi != null)
			{
				return fi;
			}

			fi = this.FieldExists(lfi, "id");
			if (fi != null)
			{
				return fi;
			}
			return null;
		}

		private FieldInfo FieldExists(List<FieldInfo> info, string fieldName)
		{
			return info.Find(f =>
			{
				return (f.Name == fieldName);
			}
			);
		}

		private void LoadBinary(string path)
		{
			try
			{
				// If this throws, simData keeps whatever was loaded before, and the MakeTree call
				// that follows rebuilds from that earlier data.
				this.simData = Main.DeserializeFromFile(path);
			}
			catch (Exception ex)
			{
				MessageBox.Show("Error: " + ex);
			}

			if (this.simData != null)
			{
				this.saveButton.Enabled = true;
			}
		}

		private void SaveBinary(string path)
		{
			if (this.simData != null)
			{
				try
				{
					// Write-backs run before serializing so edits made on boxed copies reach
					// simData. The list is kept, so each later save runs them again.
					foreach (Action writeBack in this.writeBacks)
					{
						writeBack();
					}
					Main.SerializeToFile(this.simData, path);
				}
				catch (Exception ex)
				{
					MessageBox.Show("Error saving: \r\n" + ex);
				}
			}
		}

		private void tree_BeforeSelect(object sender, TreeViewCancelEventArgs e)
		{
			// Clearing before the selection changes leaves at most one editor in the panel.
			this.editPanel.Controls.Clear();
		}

		private void tree_AfterSelect(object sender, TreeViewEventArgs e)
		{
			// Untagged nodes yield null here and show no editor.
			ObjectInfo ob = (ObjectInfo)this.tree.SelectedNode.Tag;
			if (ob != null)
			{
				if (ob.obj != null)
				{
					Type blah = ob.obj.GetType();
					FieldInfo field = ob.fieldInfo;
					// The editor gets the field and its owning object, so a commit changes that
					// owner, which is a boxed copy when the owner is a struct.
					ValueEditor ed = new ValueEditor(field, ob.obj, "Commit", field.Name, blah.Name);
					this.editPanel.Controls.Add(ed);
				}
			}
		}

		/// <summary>
		/// Returns the focused control itself, descending only into the child that contains focus.
		/// Returns null when nothing in the collection has focus.
		/// </summary>
		private static Control getFocused(Control.ControlCollection controls)
		{
			foreach (Control control in controls)
			{
				if (control.Focused)
				{
					return control;
				}
				else
				{
					if (control.ContainsFocus)
					{
						return getFocused(control.Controls);
					}
				}
			}
			return null;
		}

		private void splitContainer_MouseDown(object sender, MouseEventArgs e)
		{
			// The control holding focus before the press is remembered so MouseUp can give focus
			// back to it.
			this.focused = getFocused(this.Controls);
		}

		private void splitContainer_MouseUp(object sender, MouseEventArgs e)
		{
			if (this.focused != null)
			{
				this.focused.Focus();
				this.focused = null;
			}
		}

		private void button3_Click(object sender, EventArgs e)
		{
			if (this.openBinaryDialog.ShowDialog() == DialogResult.OK)
			{
				this.LoadBinary(this.openBinaryDialog.FileName);
				this.MakeTree();
			}
		}

		private void saveButton_Click(object sender, EventArgs e)
		{
			if (this.saveDialog.ShowDialog() == DialogResult.OK)
			{
				this.SaveBinary(this.saveDialog.FileName);
			}
		}
	}
}
