/*
 * Backs one chart line's legend entry: it keeps the line's name, color and visibility in a
 * bindable model and pushes each change onto a SciChart line series and its axis marker
 * annotation. Initial must run before any setter or command, because it supplies the series,
 * annotation and color manager that SetLineColor and the visibility handlers use. A color picked
 * in the dialog recolors the series, the annotation, a supported point marker and this line's slot
 * in the color manager, then raises ColorChanged. Every method that touches the chart catches and
 * logs its exceptions with the variety code as a prefix.
 */
using System;
using System.Windows.Media;
using System.Windows.Input;
using OptionSkew;
using Prism.Mvvm;
using Puzzle.Predefine.Command;
using ColorDialog;
using SciChart.Charting.Model.ChartSeries;
using VolCurveManager.Models;
using VolCurveManager.Utility;
using static VolCurveManager.VolCurveManagerModule;
using SciChart.Charting.Visuals.PointMarkers;

namespace VolCurveManager.ViewModels
{
    public class ChartLineControlViewModel : BindableBase
    {
        LineRenderableSeriesViewModel m_objLineRenderable;
        AxisMarkerAnnotationViewModel m_objAnnotation;
        /// <summary>
        /// Color manager that may be shared with other lines; SetLineColor writes this line's color
        /// back into it at m_iColorIndex.
        /// </summary>
        ColorManager m_objColorManager;

        private ChartLineControl m_objModel = new ChartLineControl();

        /// <summary>
        /// Raised with the line name and new color only after the dialog is confirmed, so direct
        /// calls to SetLineColor do not raise it.
        /// </summary>
        public event Action<string, Color> ColorChanged;

        public SolidColorBrush LineColor
        {
            get => m_objModel.LineColor;
            set
            {
                // Brushes compare by reference here, so the new brush that SetLineColor creates on
                // each call always passes this check and raises the change.
                if (m_objModel.LineColor == value) return;
                m_objModel.LineColor = value;
                RaisePropertyChanged(nameof(LineColor));
            }
        }

        public string Name
        {
            get => m_objModel.Name;
            set
            {
                if (m_objModel.Name == value) return;
                m_objModel.Name = value;
                RaisePropertyChanged(nameof(Name));
            }
        }

        public bool IsLineVisible
        {
            get => m_objModel.IsLineVisible;
            set
            {
                if (m_objModel.IsLineVisible == value) return;
                m_objModel.IsLineVisible = value;
                RaisePropertyChanged(nameof(IsLineVisible));
            }
        }

        private readonly RelayCommand m_objColorChangedCommand;
        public ICommand ColorChangedCommand => m_objColorChangedCommand;

        private readonly RelayCommand m_objLineVisibleChangedCommand;
        public ICommand LineVisibleChangedCommand => m_objLineVisibleChangedCommand;

        bool m_bHasPointMarker;
        int m_iColorIndex;

        string m_strVarietyNameCode = "";

        public ChartLineControlViewModel()
        {
            m_objColorChangedCommand = new RelayCommand(OnColorChanged);
            m_objLineVisibleChangedCommand = new RelayCommand(OnLineVisibleChanged);
        }

        public void Initial(string strVarietyNameCode, string strName, ColorManager objColorManager, int iColorIndex, bool bIsLineVisible,
            LineRenderableSeriesViewModel objLineRenderable, bool bHasPointMarker, AxisMarkerAnnotationViewModel objAnnotation)
        {
            try
            {
                m_iColorIndex = iColorIndex;
                m_objColorManager = objColorManager;
                m_bHasPointMarker = bHasPointMarker;
                m_objAnnotation = objAnnotation;
                m_strVarietyNameCode = strVarietyNameCode;
                Name = strName;
                // This only sets the bound flag; the series and annotation keep their own
                // visibility until the visibility command or SetLineVisible runs.
                IsLineVisible = bIsLineVisible;
                // Stored before SetLineColor runs, because that method writes the stroke onto this
                // series.
                m_objLineRenderable = objLineRenderable;
                // Reads the color from the manager's slot, and SetLineColor then writes that same
                // color back into the same slot.
                SetLineColor(m_objColorManager.GetColor(iColorIndex));
            }
            catch (System.Exception ex)
            {
                WriteLog($"Initial() {ex}", true);
            }
        }

        public void SetLineColor(Color objColor)
        {
            try
            {
                LineColor = new SolidColorBrush(objColor);

                m_objLineRenderable.Stroke = objColor;

                // The annotation background uses the same brush instance as LineColor.
                m_objAnnotation.Background = (Brush)this.LineColor;
                // The text color is worked out by the color manager from the line color, so the
                // label follows each recolor.
                m_objAnnotation.Foreground = new SolidColorBrush(m_objColorManager.CalculateForegroundColor(objColor));

                m_objColorManager.SetColor(m_iColorIndex, objColor);

                // Only ellipse and sprite markers are recolored. Ellipse markers get both stroke
                // and fill, sprite markers only the stroke, and any other marker type keeps its
                // color.
                if (m_bHasPointMarker)
                {
                    var marker = m_objLineRenderable.PointMarker;
                    if (marker != null)
                    {
                        switch (marker)
                        {
                            case EllipsePointMarker ellipseMarker:
                                ellipseMarker.Stroke = objColor;
                                ellipseMarker.Fill = objColor;
                                break;
                            case SpritePointMarker spriteMarker:
                                spriteMarker.Stroke = objColor;
                                break;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                WriteLog($"SetLineColor() {ex}", true);
            }
        }

        private void OnColorChanged()
        {
            try
            {
                var colorDialog = new SmallColorDialog(LineColor.Color);

                colorDialog.SetLanguage(m_objLanguageSupport.GetString("ColorDialog.Determine"), m_objLanguageSupport.GetString("ColorDialog.Cancel"), m_objLanguageSupport.GetString("ColorDialog.Title"));

                // ShowDialog returns a nullable bool, so only an explicit true applies the color.
                // Cancel or a closed dialog leaves everything unchanged.
                if (colorDialog.ShowDialog() == true)
                {
                    SetLineColor(colorDialog.SelectedColor);
                    ColorChanged?.Invoke(Name, colorDialog.SelectedColor);
                }
            }
            catch (System.Exception ex)
            {
                WriteLog($"OnColorChanged() {ex}", true);
            }
        }

        /// <summary>
        /// Applies the current IsLineVisible value, so the bound flag must already hold the new
        /// state when the command runs.
        /// </summary>
        private void OnLineVisibleChanged()
        {
            try
            {
                m_objLineRenderable.IsVisible = IsLineVisible;
                m_objAnnotation.IsHidden = !IsLineVisible;
            }
            catch (System.Exception ex)
            {
                WriteLog($"OnLineVisibleChanged() {ex}", true);
            }
        }

        /// <summary>
        /// Sets the bound flag and the chart objects together, for callers that change visibility
        /// in code rather than through the command.
        /// </summary>
        public void SetLineVisible(bool bIsVisible)
        {
            try
            {
                IsLineVisible = bIsVisible;
                m_objLineRenderable.IsVisible = bIsVisible;
                m_objAnnotation.IsHidden = !bIsVisible;
            }
            catch (System.Exception ex)
            {
                WriteLog($"SetLineVisible() {ex}", true);
            }
        }

        private void WriteLog(string strMsg, bool bIsException = false)
        {
            // Every log line is tagged with the variety code and a fixed class label, so entries
            // from different varieties can be told apart.
            VolCurveManagerModule.WriteLog($"[{m_strVarietyNameCode}][ChartSelectorViewModel]{strMsg}", bIsException);
        }
    }
}
