/// <summary>
/// A toggle whose tick mirrors GraphicsManager.UseDynamicOptimiser: the tick is set on enable and
/// resynced every frame so changes made elsewhere show. A press flips the setting, passes false to
/// SetDynamicOptimisationFirstTime, and resets DynamicOptimiser.OptimisationLevel to 0 when
/// switching on.
/// </summary>
public class GraphicsMenuButtonDynamicOptimsation : OptionsMenuToggleButton
{
    private void OnEnable()
    {
        tickImage.enabled = GraphicsManager.UseDynamicOptimiser;
    }

    private void Update()
    {
        if (tickImage.enabled != GraphicsManager.UseDynamicOptimiser)
        {
            tickImage.enabled = GraphicsManager.UseDynamicOptimiser;
        }
    }

    public override void ButtonPressed()
    {
        GraphicsManager.SetDynamicOptimisation(!GraphicsManager.UseDynamicOptimiser);
        GraphicsManager.SetDynamicOptimisationFirstTime(false);
        tickImage.enabled = GraphicsManager.UseDynamicOptimiser;

        // wind optimisation level back if turning back on
        if (GraphicsManager.UseDynamicOptimiser)
        {
            DynamicOptimiser.OptimisationLevel = 0;
        }
    }
}
