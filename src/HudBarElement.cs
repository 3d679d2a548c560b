/*
 * Draws a labelled horizontal meter for a HUD element. It draws a backing panel sized to the
 * label's text height, puts the localised label on the left, and places a rounded bar on the right
 * that is filled by the current value's fraction between a minimum and a maximum. An optional fill
 * for a potential value is drawn under the main fill, and the integer current and maximum values
 * can be printed at the bar's centre. Callers set the bar state through write-only properties, and
 * Render combines it with the shared element width, margin, panel colour and fade alpha from
 * HudElement.
 */
using Tuna;

using Color = ZalsaLix.Color;
using Vec2 = ZalsaLix.Vector2;

internal class HudBarElement : HudElement
{
	/// <summary>
	/// Border value passed to both panel Rect calls.
	/// </summary>
	private const float HUD_PANEL_BORDER = 0.010f;

	private float m_BarEnergyMin;
	private float m_BarEnergyMax;
	private float m_BarEnergyCurrent;
	private float m_BarEnergyPotential;
	private Color m_BarBackgroundColour = Color.black;
	private Color m_BarOutlineColour = Color.white;
	private Color m_BarLevelColour = Color.green;
	private Color m_BarLabelColour = Color.white;
	private string m_BarLabel;
	private float m_BarFontSize = 1.0f;
	private bool m_ShowValues;
	private float m_ValueFontSize = 1.0f;
	/// <summary>
	/// Composite format that receives the current value as {0} and the maximum as {1}, or a dash
	/// for both when either is negative after truncation to int.
	/// </summary>
	private string m_ValueFormat = "{0} / {1}";
	/// <summary>
	/// When true, Render never calls SetLayer, so everything is drawn on whatever layer the caller
	/// selected.
	/// </summary>
	private bool m_OverrideLayers;

	public float BarEnergyMin { set { m_BarEnergyMin = value; } }
	public float BarEnergyMax { get { return m_BarEnergyMax; } set { m_BarEnergyMax = value; } }
	public float BarEnergyCurrent { set { m_BarEnergyCurrent = value; } }
	public float BarEnergyPotential { set { m_BarEnergyPotential = value; } }
	public Color BarBackgroundColour { set { m_BarBackgroundColour = value; } }
	public Color BarOutlineColour { set { m_BarOutlineColour = value; } }
	public Color BarLevelColour { set { m_BarLevelColour = value; } }
	public Color BarLabelColour { set { m_BarLabelColour = value; } }
	public string BarLabel { set { m_BarLabel = value; } }
	public float BarFontSize { set { m_BarFontSize = value; } }
	public bool ShowValues { set { m_ShowValues = value; } }
	public float ValueFontSize { set { m_ValueFontSize = value; } }
	public string ValueFormat { set { m_ValueFormat = value; } }
	public bool OverrideLayers { set { m_OverrideLayers = value; } }

	public HudBarElement() : base()
	{ }

	public override void Render()
	{
		if (Active == false)
		{
			return;
		}

		base.Render();

		// The whole meter is offset by the animation's X and Y, so it slides as the in and out
		// animation plays.
		Vec2 lPosition = Position;
		lPosition.x += Animation.X;
		lPosition.y += Animation.Y;

		float lMin = m_BarEnergyMin;
		float lMax = m_BarEnergyMax;
		float lCurrent = m_BarEnergyCurrent;
		float lPotential = m_BarEnergyPotential;

		float lPercentage;
		float lPotentialPercentage = 0.0f;
		// The bar is forced full when current equals maximum, and the potential fill is skipped in
		// that case. Otherwise both fractions are clamped to 0..1; for example min 0, max 40 and
		// current 10 give 0.25.
		if (lMax == lCurrent)
		{
			lPercentage = 1.0f;
		}
		else
		{
			lPercentage = TTMathf.Clamp01((lCurrent - lMin) / (lMax - lMin));
			if (lPotential > 0.0f)
			{
				lPotentialPercentage = TTMathf.Clamp01((lPotential - lMin) / (lMax - lMin));
			}
		}

		// The label is a locale key, and the measured height of the translated text sets both the
		// panel height and the bar thickness.
		string lText = App.sLocale.GetText(m_BarLabel);

		float lTextWidth;
		float lTextHeight;
		App.sDrawing.MeasureText(lText, m_BarFontSize, out lTextWidth, out lTextHeight);

		Color lColour = HudElement.PanelColour;
		lColour.a *= FadeAlpha;

		// lOffset is the panel centre, half the shared element width across and half the text
		// height down from the animated position.
		Vec2 lOffset = lPosition;
		lOffset.x += ElementWidth / 2.0f;
		lOffset.y += lTextHeight / 2.0f;

		if (m_OverrideLayers == false)
		{
			App.sDrawing.SetLayer(Drawing.Layers.HudBackground);
		}

		App.sDrawing.Rect((int)ResourceManager.Textures.UISoftCircle, lOffset, ElementWidth, lTextHeight, HUD_PANEL_BORDER, lColour);

		// A second strip, a quarter of the text height tall, is drawn in the same colour with its
		// centre shifted down by 3/8 of the text height.
		App.sDrawing.Rect((int)ResourceManager.Textures.UISoftCircle, lOffset + new Vec2(0.0f, lTextHeight / 4.0f * 3.0f / 2.0f), ElementWidth, lTextHeight / 4.0f, HUD_PANEL_BORDER, lColour);

		Color lTextColour = m_BarLabelColour;
		lTextColour.a *= FadeAlpha;

		if (m_OverrideLayers == false)
		{
			App.sDrawing.SetLayer(Drawing.Layers.HudText);
		}

		lPosition.x += ElementLeftMargin;

		App.sDrawing.DrawText(lText, lPosition, m_BarFontSize, lTextColour);

		// The bar starts after the label plus two margins and fills the remaining width less a
		// third margin. With width 1.0, text width 0.3 and margin 0.02, lX is 0.34 and lWidth is
		// 0.64.
		float lX = lTextWidth + (ElementLeftMargin * 2.0f);
		float lWidth = ElementWidth - lTextWidth - (ElementLeftMargin * 3.0f);

		const float lBarHeight = 0.8f;
		// Used as the bar's full drawn height, which is 0.8 of the label's text height.
		float lBarHalfHeight = lTextHeight * lBarHeight;

		float lRenderAlpha = FadeAlpha;

		App.sDisplaySettings.AspectRatio();

		{
			Vec2 lBarCenter = lOffset;
			// Moving right by half of lX from the panel centre puts the bar's left edge 1.5
			// margins after the label's end and its right edge half a margin inside the panel.
			lBarCenter += new Vec2(lX / 2.0f, 0.0f);

			Vec2 lDimension = new Vec2(lWidth, lBarHalfHeight);

			// Background
			Color lBackgroundColour = m_BarBackgroundColour;
			lBackgroundColour.a *= lRenderAlpha;

			// OutLine
			Color lBorderColour = m_BarOutlineColour;
			lBorderColour.a *= lRenderAlpha;

			Color lBarColour = m_BarLevelColour;
			lBarColour.a *= lRenderAlpha;

			// The values text is centred on the whole bar, captured before the fills move
			// lBarCenter.
			Vec2 lValuesCenter = lBarCenter;

			if (m_OverrideLayers == false)
			{
				App.sDrawing.SetLayer(Drawing.Layers.HudForeground);
			}

			App.sDrawing.RectRounded((int)ResourceManager.Textures.UISoftCircle, lBarCenter, lDimension.x, lDimension.y, lBackgroundColour);
			App.sDrawing.RectRounded((int)ResourceManager.Textures.UIOutline, lBarCenter, lDimension.x, lDimension.y, lBorderColour);

			// Max bar
			if (lPotentialPercentage > 0.0f)
			{
				// Centre the bar
				Vec2 lPercentageLeft = lBarCenter;
				// The full bar's centre and size are saved so that the main fill below is measured
				// against the whole bar, not against the potential fill.
				Vec2 lDimensionDimensionLeft = lDimension;

				// Moving the centre to the left edge and then right by half the filled width keeps
				// the fill left-aligned; a 0.6-wide bar at 50% moves its centre left by 0.15.
				lBarCenter.x -= lDimension.x / 2.0f;
				lBarCenter.x += (lDimension.x * lPotentialPercentage) / 2.0f;
				lDimension.x *= lPotentialPercentage;

				Color lPercentageColour = new Color(0.1f, 0.6f, 0.1f, lRenderAlpha);

				// A potential fill that reaches the maximum switches from the dark green to a gold
				// colour.
				if (lPotentialPercentage == 1.0f)
				{
					lPercentageColour = new Color(0.85f, 0.65f, 0.15f, lRenderAlpha);
				}

				// Draw Max bar
				App.sDrawing.RectRounded((int)ResourceManager.Textures.UISoftCircle, lBarCenter, lDimension.x, lDimension.y, lPercentageColour);

				// Restore back to the background centre
				lBarCenter = lPercentageLeft;
				lDimension = lDimensionDimensionLeft;
			}

			// Centre the bar
			lBarCenter.x -= lDimension.x / 2.0f;
			lBarCenter.x += (lDimension.x * lPercentage) / 2.0f;
			lDimension.x *= lPercentage;

			App.sDrawing.RectRounded((int)ResourceManager.Textures.UISoftCircle, lBarCenter, lDimension.x, lDimension.y, lBarColour);

			if (m_ShowValues == true)
			{
				if (m_OverrideLayers == false)
				{
					App.sDrawing.SetLayer(Drawing.Layers.HudText);
				}

				string lValuesText;
				// Both values are truncated to int before the sign check and before formatting, so
				// 3.9 of 10.0 shows as 3 and 10.
				if ((int)m_BarEnergyCurrent >= 0 && (int)m_BarEnergyMax >= 0)
				{
					lValuesText = string.Format(m_ValueFormat, (int)m_BarEnergyCurrent, (int)m_BarEnergyMax);
				}
				else
				{
					lValuesText = string.Format(m_ValueFormat, "-", "-");
				}

				float lWidthValues;
				float lHeightValues;
				App.sDrawing.MeasureText(lValuesText, m_ValueFontSize, out lWidthValues, out lHeightValues);

				App.sDrawing.DrawText(lValuesText, lValuesCenter - new Vec2(lWidthValues / 2.0f, lHeightValues / 2.0f), m_ValueFontSize, lTextColour);
			}
		}
	}
}
