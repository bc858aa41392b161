/*
 * Reads and writes per-range text formatting for the editor: font name, size, bold and italic,
 * foreground and background color, underline and strikethrough, plus the editor-wide alignment. On
 * the read side, GetCustomAttributeInSelectedRange merges the attribute infos that overlap a range
 * into one CustomAttribute, and it sets a field only when the coverage and the values are uniform.
 * On the write side, updateEditorWithCustomAttribute wraps each change in an action passed to
 * RunAndRegisterUndoAction. The two WithoutUndo methods apply changes straight to the whole text
 * and then call UpdateContentRender. A table whose Location falls inside the range is updated
 * through its own Table object rather than through the info lists.
 * FindAttributeInfosIntersectWithRange splits one kind of info list into the entries that overlap
 * a range and the entries that do not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.Mind.FormulaLib.Commons;
using ELLEDEX.Mind.FormulaLib.Drawer;
using ELLEDEX.Mind.FormulaLib.Drawer.TextLayout;
using ELLEDEX.Business.Model.Basic;
using Newtonsoft.Json;
using ELLEDEX.IncidentReporting;
using System.Windows.Controls;

namespace ELLEDEX.Mind.FormulaLib.Visuals
{
	public partial class VisualTextEditor : EditorInnerVisual
	{
		#region FgColorInfo

		//删除指定范围的 FGColorInfo
		public void clearFgColorInfoWithSeletedRange(Range range)
		{
			// An empty range returns before tables or the color list are touched, so a bare caret
			// clears nothing.
			if (range.Length == 0)
			{
				return;
			}

			try
			{
				foreach (TableBlock tableBlock in Tables)
				{
					// A table counts as inside the range only by its Location, and a matching
					// table has the foreground of all its cells cleared, not just part of it.
					if (range.ContainLocation(tableBlock.Location))
					{
						tableBlock.Table.ClearAllCellForeground();
					}
				}

				// This check comes after the table loop, so tables are still cleared even when no
				// FgColorInfo exists.
				if (FgColorInfos == null || FgColorInfos.Count == 0) { return; }

				// The list is copied into a base-typed list for the shared helper, and the result
				// is read back from fgAttrs, so the helper's changes must be made on that list.
				List<BaseAttributeInfo> fgAttrs = FgColorInfos.Cast<BaseAttributeInfo>().ToList();
				clearAttributeInfoWithSelectedRange(fgAttrs, range);

				List<FgColorInfo> infos = fgAttrs.Cast<FgColorInfo>().ToList();

				// Clear followed by AddRange replaces the contents but keeps the same FgColorInfos
				// list object.
				FgColorInfos.Clear();
				FgColorInfos.AddRange(infos);
			}
			catch (Exception e)
			{
				// The exception is logged and not rethrown, so callers get no sign that the clear
				// failed.
				Logger.LogException("清除指定范围内自定义前景色信息时出错！", e);
			}
		}


		public void clearAllFgColorInfos()
		{
			// Wrapping the clear in an action lets RunAndRegisterUndoAction record it, so clearing
			// all foreground colors can be undone.
			Action action = () =>
			{
				Range range = new Range(0, m_originalText.Length);
				clearFgColorInfoWithSeletedRange(range);
			};
			RunAndRegisterUndoAction(action);
		}

		#endregion//FGColorInfo

		#region CustomProperties

		//根据给定selectedRange 获取相应的自定义属性组合

		public CustomAttribute GetCustomAttributeInSelectedRange(bool ignoreSelectRange = false)
		{
			// This object is returned even when an exception is caught, so callers always get a
			// result, though it may be only partly filled.
			CustomAttribute customAttribute = new CustomAttribute();

			//首先获取选中区间的 各种attributeInfo 信息

			Range range = _SelectedRange;
			// The same flag is passed to each Get... call below, so the range used for coverage
			// and the info lists it is compared with always refer to the same span.
			if (ignoreSelectRange)
			{
				range = new Range(0, m_originalText.Length);
			}

			try
			{
				List<TextAttributeInfo> textAttributeInfos = GetSelectionTextAttributeInfos(ignoreSelectRange);
				List<FgColorInfo> fgInfos = GetSelectionFgColorInfos(ignoreSelectRange);
				List<BgColorInfo> bgInfos = GetSelectionBgColorInfos(ignoreSelectRange);

				/*******
                 * 默认填写控件的相关属性
                 * ******/

				string originalFontName = this._textDrawer.FontName;
				// These control-level values are the fallbacks used when no attribute info covers
				// the text.
				double originalFontSize = this.FontSize;

				int originalStyleIndex = this._textDrawer.FontStyleIndex;
				string originalStyleStr = this._textDrawer.Typeface.Weight.ToString();
				string originalEngStyle = this._textDrawer.Typeface.Style.ToString();
				bool originalIsBold = false;
				bool originalIsItalic = false;
				string originalfgColorStr = this.Foreground.ToString();

				// Bold is inferred by a substring test on the FontWeight name, so names such as
				// "Bold" or "SemiBold" count as bold and "Normal" does not.
				if (originalStyleStr.ToLower().Contains("bold"))
				{
					originalIsBold = true;
				}
				// Italic and Oblique typeface styles both count as italic.
				if (originalEngStyle.ToLower().Contains("italic") || originalEngStyle.ToLower().Contains("oblique"))
				{
					originalIsItalic = true;
				}

				#region textAttribute

				// Each list collects distinct values. If a list ends with one entry, that value is
				// uniform over the range; more than one entry means the text is mixed.
				List<string> fNames = new List<string>();
				List<double> fSizes = new List<double>();
				List<bool> fBolds = new List<bool>();
				List<bool> fItalics = new List<bool>();

				int len = 0;

				//属性类型可以是textstyle 北京颜色  markline类型，  
				foreach (TextAttributeInfo attributeInfo in textAttributeInfos)
				{
					if (attributeInfo != null)
					{
						Range attributeRange = attributeInfo.Range;
						// len sums the overlap of each info with the range. For example, for a
						// 10-character range starting at 5, infos covering characters 0–7 and 8–19
						// add 3 and 7, giving 10, which equals range.Length.
						Range RangeInt = range.IntersectRangeWithRange(attributeRange);
						len += RangeInt.Length;

						if (fNames.Contains(attributeInfo.FName) == false)
						{
							fNames.Add(attributeInfo.FName);
						}

						if (fSizes.Contains(attributeInfo.FSize) == false)
						{
							fSizes.Add(attributeInfo.FSize);
						}
						bool isItalic = false;
						// FStyle is split into two booleans, and BoldItalic counts toward both the
						// italic list and the bold list.
						if (attributeInfo.FStyle == CustomFontStyle.Italic || attributeInfo.FStyle == CustomFontStyle.BoldItalic)
						{
							isItalic = true;
						}
						if (fItalics.Contains(isItalic) == false)
						{
							fItalics.Add(isItalic);
						}


						bool isBold = false;
						if (attributeInfo.FStyle == CustomFontStyle.Bold || attributeInfo.FStyle == CustomFontStyle.BoldItalic)
						{
							isBold = true;
						}
						if (fBolds.Contains(isBold) == false)
						{
							fBolds.Add(isBold);
						}

					}
				}

				#endregion

				#region TextColor
				List<string> fgColorStrs = new List<string>();
				int f_len = 0;
				foreach (FgColorInfo fgInfo in fgInfos)
				{
					if (fgInfo != null)
					{
						Range attributeRange = fgInfo.Range;
						Range RangeInt = range.IntersectRangeWithRange(attributeRange);
						// Foreground coverage is summed the same way as font coverage, in its own
						// counter f_len.
						f_len += RangeInt.Length;

						if (fgColorStrs.Contains(fgInfo.FColor) == false)
						{
							fgColorStrs.Add(fgInfo.FColor);
						}
					}
				}
				#endregion

				//背景色
				List<string> bgColorStrs = new List<string>();
				int b_len = 0;

				foreach (BgColorInfo bgInfo in bgInfos)
				{
					if (bgInfo != null)
					{
						Range attributeRange = bgInfo.Range;
						Range RangeInt = range.IntersectRangeWithRange(attributeRange);

						b_len += RangeInt.Length;

						if (bgColorStrs.Contains(bgInfo.BColor) == false)
						{
							bgColorStrs.Add(bgInfo.BColor);
						}
					}
				}

				// Font fields are set only when the summed coverage equals the range length. When
				// coverage is partial, neither branch runs, and when a list holds several values,
				// that field is left as the CustomAttribute default, which signals mixed
				// formatting.
				if (len != 0 && len == range.Length)
				{
					if (fNames.Count == 1)
					{
						customAttribute.FontName = fNames.FirstOrDefault();
					}
					else if (fNames.Count == 0)
					{
						customAttribute.FontName = originalFontName;
					}

					if (fSizes.Count == 1)
					{
						customAttribute.FontSize = fSizes.FirstOrDefault();
					}
					else if (fSizes.Count == 0)
					{
						customAttribute.FontSize = originalFontSize;
					}

					if (fBolds.Count == 1)
					{
						customAttribute.IsBold = fBolds.FirstOrDefault();
					}
					else if (fBolds.Count == 0)
					{
						customAttribute.IsBold = originalIsBold;
					}

					if (fItalics.Count == 1)
					{
						customAttribute.IsItalic = fItalics.FirstOrDefault();
					}
					else if (fItalics.Count == 0)
					{
						customAttribute.IsItalic = originalIsItalic;
					}
				}
				else if (len == 0)
				{
					customAttribute.FontName = originalFontName;
					customAttribute.FontSize = originalFontSize;
					customAttribute.IsBold = originalIsBold;
					customAttribute.IsItalic = originalIsItalic;
				}

				// Foreground follows the same rule as the font fields and falls back to the
				// control's Foreground brush string.
				if (f_len != 0 && f_len == range.Length)
				{
					if (fgColorStrs.Count == 1)
					{
						customAttribute.ForegroundColor = fgColorStrs.FirstOrDefault();
					}
					else if (fgColorStrs.Count == 0)
					{
						customAttribute.ForegroundColor = originalfgColorStr;
					}

				}
				else if (f_len == 0)
				{
					customAttribute.ForegroundColor = originalfgColorStr;
				}

				// Unlike the checks above, this one has no zero-coverage fallback. A non-empty
				// range with no background info leaves BackgroundColor unset, and so does a range
				// with several colors.
				if (b_len == range.Length)
				{
					if (bgColorStrs.Count == 1)
					{
						customAttribute.BackgroundColor = bgColorStrs.FirstOrDefault();
					}
				}

				// Underline and strikethrough come from GetCommonTextMarkInfo with the same flag,
				// not from the coverage sums above.
				MarkLineInfo markLineInfo = GetCommonTextMarkInfo(ignoreSelectRange);
				customAttribute.IsUnderline = markLineInfo.UnderLineExist;
				customAttribute.IsStrikeThrough = markLineInfo.StrikeThroughExist;
				// Alignment and the content background are read from the editor itself, so they do
				// not depend on the range.
				customAttribute.Alignment = (int)Alignment;

				if (Background != null)
				{
					customAttribute.ContentColor = Background.ToString();
				}

				return customAttribute;
			}
			catch (Exception e)
			{
				Logger.LogException("获取选中区间文本组合属性时出错！", e);
				return customAttribute;
			}
		}

		/*******根据选中customAttribute-属性  更改对应的Info****/
		public void UpdateWholeCustomAttributeWithoutUndo_Formulate(CustomAttribute customAttribute, List<AttributeChangeType> changed)
		{
			// Every change here covers the whole text and no undo entry is registered.
			Range range = new Range(0, m_originalText.Length);

			// Each listed change type is applied on its own in a fixed order. Tables are not
			// updated here, and list entries not checked below, such as IncreaseFontSize, have no
			// effect.
			if (changed.Contains(AttributeChangeType.ChangeForegroundColor))
			{
				// The color comes from this instance's ForegroundColor, whereas the single-change
				// methods read the static CustomAttribute.SelectedForeground.
				string foregrond = customAttribute.ForegroundColor;
				updateFgColorInfoWithSelectedColor(range, foregrond);
			}

			if (changed.Contains(AttributeChangeType.ChangeBackgroundColor))
			{
				string background = customAttribute.BackgroundColor;
				updateBgColorInfoWithSelectedColor(range, background);
			}

			if (changed.Contains(AttributeChangeType.ChangeFontName))
			{
				updateAttributeInfoWithAttribute(range, customAttribute, AttributeChangeType.ChangeFontName);
			}

			if (changed.Contains(AttributeChangeType.ChangeFontSize))
			{
				updateAttributeInfoWithAttribute(range, customAttribute, AttributeChangeType.ChangeFontSize);
			}

			if (changed.Contains(AttributeChangeType.ApplyBold))
			{
				updateAttributeInfoWithAttribute(range, customAttribute, AttributeChangeType.ApplyBold);
			}

			if (changed.Contains(AttributeChangeType.ApplyItalic))
			{
				updateAttributeInfoWithAttribute(range, customAttribute, AttributeChangeType.ApplyItalic);
			}

			if (changed.Contains(AttributeChangeType.UnderlineChanged))
			{
				updateAttributeInfoWithAttribute(range, customAttribute, AttributeChangeType.UnderlineChanged);
			}

			if (changed.Contains(AttributeChangeType.StrikeThroughChanged))
			{
				updateAttributeInfoWithAttribute(range, customAttribute, AttributeChangeType.StrikeThroughChanged);
			}

			if (changed.Contains(AttributeChangeType.ChangeAlignment))
			{
				// Alignment is stored as an int and cast back to TextAlignment.
				Alignment = (TextAlignment)customAttribute.Alignment;
			}

		
			// Rendering happens once, after all listed changes are applied.
			UpdateContentRender("");
		}

		public void UpdateWholeCustomAttributeWithoutUndo(CustomAttribute customAttribute, AttributeChangeType changeType)
		{
			Range range = new Range(0, m_originalText.Length);

			//本来想范围列表保存 textStyleInfo ,fgColorInfo,bgColor,markline,本身是放通在一个类里 ，这里描述容易看清楚
			//是那个类型

			//1.textStyle
			//2.fgColor
			//3.bgColor
			//4.markline
			switch (changeType)
			{
				// Tables receive the result of Clone() on the passed instance, but the text infos
				// use the static SelectedForeground value instead of the instance's
				// ForegroundColor.
				case AttributeChangeType.ChangeForegroundColor:
					{
						UpdateTablesAttributeInRange(range, customAttribute.Clone(), changeType);
						string selectedColor = CustomAttribute.SelectedForeground;
						updateFgColorInfoWithSelectedColor(range, selectedColor);
					}
					break;
				case AttributeChangeType.ChangeBackgroundColor:
					{
						UpdateTablesAttributeInRange(range, customAttribute.Clone(), changeType);
						string selectedColor = CustomAttribute.SelectedBackground;
						updateBgColorInfoWithSelectedColor(range, selectedColor);
					}
					break;
				// These six font cases share one path, because updateTextAttributeInfo tells them
				// apart by changeType.
				case AttributeChangeType.ChangeFontName:
				case AttributeChangeType.ChangeFontSize:
				case AttributeChangeType.IncreaseFontSize:
				case AttributeChangeType.DecreaseFontSize:
				case AttributeChangeType.ApplyBold:
				case AttributeChangeType.ApplyItalic:
					UpdateTablesAttributeInRange(range, customAttribute.Clone(), changeType);
					updateAttributeInfoWithAttribute(range, customAttribute, changeType);
					break;
				case AttributeChangeType.UnderlineChanged:
				case AttributeChangeType.StrikeThroughChanged:
					UpdateTablesAttributeInRange(range, customAttribute.Clone(), changeType);
					updateAttributeInfoWithAttribute(range, customAttribute, changeType);
					break;
				case AttributeChangeType.ChangeAlignment:
					UpdateTablesAttributeInRange(range, customAttribute.Clone(), changeType);
					Alignment = (TextAlignment)customAttribute.Alignment;
					break;
				default:
					break;
			}

		
			// The rerender runs after the switch for every change type, including ones the switch
			// ignores.
			UpdateContentRender("");
		}

		//参考word，中通过文字组合属性 非表格内容
		public void updateEditorWithCustomAttribute(CustomAttribute customAttribute, AttributeChangeType changeType, bool ignoreSelectRange = false)
		{
			// The lambdas below capture this local, which is not reassigned after the flag check,
			// so each registered action always applies to the span chosen here.
			Range range = _SelectedRange;
			if (ignoreSelectRange)
			{
				range = new Range(0, m_originalText.Length);
			}

			// An empty selection returns before anything is registered for undo.
			if (range.Length <= 0) { return; }

			//本来想范围列表保存 textAttribute ,fgColorInfo,bgColor,markline,本身是放通在一个类里 ，这里描述容易看清楚
			//是那个类型

			//1.textAttribute
			//2.fgColor
			//3.bgColor
			//4.markline
			switch (changeType)
			{
				case AttributeChangeType.ChangeForegroundColor:
					{
						Action action = () =>
						{
							UpdateTablesAttributeInRange(range, customAttribute.Clone(), changeType);
							string selectedColor = CustomAttribute.SelectedForeground;
							updateFgColorInfoWithSelectedColor(range, selectedColor);
						};
						// RunAndRegisterUndoAction receives only the action; the usage upload that
						// follows sits outside it, so it is not part of the registered step.
						RunAndRegisterUndoAction(action);
						SelfBuiltWarehouseDataUpload.AppearanceDataUpload("局部文字颜色", "右侧装扮列表");
					}
					break;
				case AttributeChangeType.ChangeBackgroundColor:
					{
						Action action = () =>
						{
							UpdateTablesAttributeInRange(range, customAttribute.Clone(), changeType);
							string selectedColor = CustomAttribute.SelectedBackground;
							updateBgColorInfoWithSelectedColor(range, selectedColor);
						};
						RunAndRegisterUndoAction(action);
						SelfBuiltWarehouseDataUpload.AppearanceDataUpload("局部文字背景色", "右侧装扮列表");
					}
					break;
				case AttributeChangeType.ChangeFontName:
				case AttributeChangeType.ChangeFontSize:
				case AttributeChangeType.IncreaseFontSize:
				case AttributeChangeType.DecreaseFontSize:
				case AttributeChangeType.ApplyBold:
				case AttributeChangeType.ApplyItalic:
					{
						Action action = () =>
						{
							UpdateTablesAttributeInRange(range, customAttribute.Clone(), changeType);
							updateAttributeInfoWithAttribute(range, customAttribute, changeType);
						};
						RunAndRegisterUndoAction(action);
						SelfBuiltWarehouseDataUpload.AppearanceDataUpload("局部字体", "右侧装扮列表");
					}
					break;
				case AttributeChangeType.UnderlineChanged:
				case AttributeChangeType.StrikeThroughChanged:
					{
						Action action = () =>
						{
							UpdateTablesAttributeInRange(range, customAttribute.Clone(), changeType);
							updateAttributeInfoWithAttribute(range, customAttribute, changeType);
						};
						RunAndRegisterUndoAction(action);
					}
					// The underline and strikethrough cases send no usage upload, unlike the color
					// and font cases.
					break;
				case AttributeChangeType.ChangeAlignment:
					{
						Action action = () =>
						{
							UpdateTablesAttributeInRange(range, customAttribute.Clone(), changeType);
							// Only this case calls UpdateContentRender inside its action; the
							// other cases here do not call it.
							Alignment = (TextAlignment)customAttribute.Alignment;
							UpdateContentRender("");
						};
						RunAndRegisterUndoAction(action);
					}
					break;
				default:
					break;
			}

			// After a selection-based change, the same range is selected again. Whole-text changes
			// leave the selection as it was.
			if (ignoreSelectRange == false)
			{
				SelectByRange(range);
			}
		}
		private void UpdateTablesAttributeInRange(Range range, CustomAttribute customAttribute, AttributeChangeType changeType)
		{
			// Returns early when the table list is null or empty, or when the range is empty.
			if (Tables == null || Tables.Count <= 0 || range.Length <= 0) { return; }

			foreach (TableBlock tableBlock in Tables)
			{
				// Each matching table is updated as a whole through UpdateWholeTableAttibute, so a
				// table is never partly restyled.
				if (range.ContainLocation(tableBlock.Location))
				{
					tableBlock.Table.UpdateWholeTableAttibute(customAttribute, changeType);
				}
			}
		}
		/// <summary>
		/// The as casts give null if the info's runtime type does not match the change type, so
		/// callers must pass an info of the matching kind. Change types with no case here, such as
		/// ChangeAlignment, leave the info unchanged.
		/// </summary>
		private void updateAttributeInfo(BaseAttributeInfo attributeInfo, CustomAttribute customAttribute, AttributeChangeType changeType)
		{
			switch (changeType)
			{
				case AttributeChangeType.ChangeForegroundColor:
					updateFgColorInfo(attributeInfo as FgColorInfo, customAttribute, changeType);
					break;
				case AttributeChangeType.ChangeBackgroundColor:
					updateBgColorInfo(attributeInfo as BgColorInfo, customAttribute, changeType);
					break;
				case AttributeChangeType.UnderlineChanged:
				case AttributeChangeType.StrikeThroughChanged:
					updateMarklineInfo(attributeInfo as MarkLineInfo, customAttribute, changeType);
					break;
				case AttributeChangeType.ChangeFontName:
				case AttributeChangeType.ChangeFontSize:
				case AttributeChangeType.IncreaseFontSize:
				case AttributeChangeType.DecreaseFontSize:
				case AttributeChangeType.ApplyBold:
				case AttributeChangeType.ApplyItalic:
					updateTextAttributeInfo(attributeInfo as TextAttributeInfo, customAttribute, changeType);
					break;

			}
		}

		private void updateMarklineInfo(MarkLineInfo markLineInfo, CustomAttribute customAttribute, AttributeChangeType changeType)
		{
			switch (changeType)
			{
				// Only the flag named by changeType is copied, so changing the underline keeps the
				// existing strikethrough value, and the reverse.
				case AttributeChangeType.UnderlineChanged:
					markLineInfo.UnderLineExist = customAttribute.IsUnderline;
					break;
				case AttributeChangeType.StrikeThroughChanged:
					markLineInfo.StrikeThroughExist = customAttribute.IsStrikeThrough;
					break;
				default:
					break;
			}
		}

		private void updateFgColorInfo(FgColorInfo fgColorInfo, CustomAttribute customAttribute, AttributeChangeType changeType)
		{
			fgColorInfo.FColor = customAttribute.ForegroundColor;
		}

		private void updateBgColorInfo(BgColorInfo bgColorInfo, CustomAttribute customAttribute, AttributeChangeType changeType)
		{
			bgColorInfo.BColor = customAttribute.BackgroundColor;
		}

		private void updateTextAttributeInfo(TextAttributeInfo textAttributeInfo, CustomAttribute customAttribute, AttributeChangeType changeType)
		{
			switch (changeType)
			{
				case AttributeChangeType.ChangeFontName:
					textAttributeInfo.FName = customAttribute.FontName;
					break;
				case AttributeChangeType.ChangeFontSize:
					textAttributeInfo.FSize = customAttribute.FontSize;
					break;
				case AttributeChangeType.IncreaseFontSize:
					// Increase and decrease start from each info's own size, so a range with mixed
					// sizes shifts every run separately instead of setting them all to one size.
					double startFontSize = textAttributeInfo.FSize;
					startFontSize = Macros.GetChangedFontSize(startFontSize, FontSizeChangedType.BigIncrease);
					textAttributeInfo.FSize = startFontSize;
					break;
				case AttributeChangeType.DecreaseFontSize:
					double endFontSize = textAttributeInfo.FSize;
					endFontSize = Macros.GetChangedFontSize(endFontSize, FontSizeChangedType.BigDecrease);
					textAttributeInfo.FSize = endFontSize;
					break;
				case AttributeChangeType.ApplyBold:
					// Applying bold keeps the italic part of the style. For example, Italic with
					// IsBold true becomes BoldItalic, and BoldItalic with IsBold false becomes
					// Italic.
					CustomFontStyle fntStyle = textAttributeInfo.FStyle;
					switch (fntStyle)
					{
						case CustomFontStyle.Regular:
						case CustomFontStyle.Bold:
							textAttributeInfo.FStyle = (customAttribute.IsBold ? CustomFontStyle.Bold : CustomFontStyle.Regular);
							break;
						case CustomFontStyle.Italic:
						case CustomFontStyle.BoldItalic:
							textAttributeInfo.FStyle = (customAttribute.IsBold ? CustomFontStyle.BoldItalic : CustomFontStyle.Italic);
							break;
					}
					break;
				case AttributeChangeType.ApplyItalic:
					// Applying italic keeps the bold part in the same way, so Bold with IsItalic
					// true becomes BoldItalic.
					CustomFontStyle fntStyle1 = textAttributeInfo.FStyle;
					switch (fntStyle1)
					{
						case CustomFontStyle.Regular:
						case CustomFontStyle.Italic:
							textAttributeInfo.FStyle = (customAttribute.IsItalic ? CustomFontStyle.Italic : CustomFontStyle.Regular);
							break;
						case CustomFontStyle.Bold:
						case CustomFontStyle.BoldItalic:
							textAttributeInfo.FStyle = (customAttribute.IsItalic ? CustomFontStyle.BoldItalic : CustomFontStyle.Bold);
							break;
					}
					break;
			}
		}

		#endregion


		/// <summary>
		/// Maps the change type to its attribute kind through Convertor and delegates to the
		/// overload below.
		/// </summary>
		private List<BaseAttributeInfo> FindAttributeInfosIntersectWithRange(Range range, AttributeChangeType changeType, bool intersect)
		{
			List<BaseAttributeInfo> infos = new List<BaseAttributeInfo>();
			AttributeType attributeType = Convertor.GetAttributeTypeWithAttributeChangeType(changeType);

			return FindAttributeInfosIntersectWithRange(range, attributeType, intersect);

		}

		/// <summary>
		/// With intersect true, this returns infos whose range overlaps the given range; with
		/// false, it returns all the others, so the two calls split the list between them. An
		/// attribute type with no case here yields an empty list.
		/// </summary>
		private List<BaseAttributeInfo> FindAttributeInfosIntersectWithRange(Range range, AttributeType attributeType, bool intersect)
		{
			List<BaseAttributeInfo> infos = new List<BaseAttributeInfo>();

			switch (attributeType)
			{
				case AttributeType.TextStyle:

					List<TextAttributeInfo> textAttributeInfos = new List<TextAttributeInfo>();
					if (intersect)
					{
						textAttributeInfos = TextAttributeInfos.FindAll(p => p.Range.IntersectWithRange(range)).ToList();
					}
					else
					{
						textAttributeInfos = TextAttributeInfos.FindAll(p => p.Range.IntersectWithRange(range) == false).ToList();
					}

					infos = textAttributeInfos.Cast<BaseAttributeInfo>().ToList();

					break;
				case AttributeType.TextForeground:
					List<FgColorInfo> fgInfos = new List<FgColorInfo>();
					if (intersect)
					{
						fgInfos = FgColorInfos.FindAll(p => p.Range.IntersectWithRange(range)).ToList();
					}
					else
					{
						fgInfos = FgColorInfos.FindAll(p => p.Range.IntersectWithRange(range) == false).ToList();
					}

					infos = fgInfos.Cast<BaseAttributeInfo>().ToList();

					break;
				case AttributeType.TextBackground:
					List<BgColorInfo> bgInfos = new List<BgColorInfo>();
					if (intersect)
					{
						bgInfos = BgColorInfos.FindAll(p => p.Range.IntersectWithRange(range)).ToList();
					}
					else
					{
						bgInfos = BgColorInfos.FindAll(p => p.Range.IntersectWithRange(range) == false).ToList();
					}

					infos = bgInfos.Cast<BaseAttributeInfo>().ToList();

					break;
				case AttributeType.TextMarkLine:
					List<MarkLineInfo> markLineInfos = new List<MarkLineInfo>();
					if (intersect)
					{
						markLineInfos = MarkLineInfos.FindAll(p => p.Range.IntersectWithRange(range)).ToList();
					}
					else
					{
						markLineInfos = MarkLineInfos.FindAll(p => p.Range.IntersectWithRange(range) == false).ToList();
					}

					infos = markLineInfos.Cast<BaseAttributeInfo>().ToList();

					break;
			}

			return infos;
		}
	}
}
