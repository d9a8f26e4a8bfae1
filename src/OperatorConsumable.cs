namespace CS
{
  /// <summary>
  /// A consumable in use is a cast: operating shows the cast animation and, for the local unit, the
  /// casting bar.
  /// </summary>
  public class OperatorConsumable : Operator
  {
    protected ItemConsumable mConsumable;

    public OperatorConsumable(Unit unit, float transition)
      : base(unit, transition)
    {
      // Inheritance is always on, so holding the use input during the switch-in transition starts
      // the cast once it ends.
      SetOperationInheritEnabled(true);

      // This is null when the unit's weapon is not an ItemConsumable.
      mConsumable = unit.GetWeapon() as ItemConsumable;
    }

    /// <summary>
    /// Retrieve the consumable associating with the operator.
    /// </summary>
    public ItemConsumable GetConsumable()
    {
      return mConsumable;
    }

    /// <summary>
    /// Invoked when this operator leaves.
    /// </summary>
    protected override void HandleLeft()
    {
      // Animation.
      mUnit.GetVisual().HandleCastStop();

      // GUI changes apply only to the battle's local unit. Other units only animate.
      if (mUnit == mUnit.GetBattle().GetLocalUnit())
      {
        // GUI Entity.
        GUIEntityCastingBar casting = GUISystem.Instance.GetEntity<GUIEntityCastingBar>();
        if (casting != null) casting.Stop();
      }
    }

    /// <summary>
    /// Invoked when enter operation state.
    /// </summary>
    protected override void HandleOperateBegin()
    {
      // Animation.
      mUnit.GetVisual().HandleCast();

      if (mUnit == mUnit.GetBattle().GetLocalUnit())
      {
        // GUI Entity.
        GUIEntityCastingBar casting = GUISystem.Instance.OpenEntity<GUIEntityCastingBar>();
        if (casting != null) casting.Start(this);
      }
    }

    /// <summary>
    /// Invoked when exit operation state.
    /// </summary>
    protected override void HandleOperateEnd(bool interrupted)
    {
      // Animation.
      mUnit.GetVisual().HandleCastStop();

      if (mUnit == mUnit.GetBattle().GetLocalUnit())
      {
        // GUI Entity.
        GUIEntityCastingBar casting = GUISystem.Instance.GetEntity<GUIEntityCastingBar>();
        if (casting != null) casting.Stop();
      }
    }
  }
}
