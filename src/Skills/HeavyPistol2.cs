namespace CalraTec.Skills
{
    /// <summary>
    /// The default Heavy Tap: shots of 170% damage with no falloff, two at attack speed 1 and more
    /// with attack speed. Each use spends one of the skill's six stocks.
    /// </summary>
    internal class HeavyPistol2 : HeavyPistol
    {
        protected override float DamageCoefficient => 1.7f;

        /// <summary>
        /// Rounded down, as Suppressive Fire counts its shots: 2 at attack speed 1, 4 at 2.
        /// </summary>
        protected override int ShotCount => (int)(2 * attackSpeedStat);
    }
}
