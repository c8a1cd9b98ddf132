/// <summary>
/// Where a coupon key leads: the group letter its use is saved under ("Coupon_" + group) and the
/// index of the package in the "Coupon" items that it grants.
/// </summary>
public class CouponGroupM
{
    public string group;
    public int index;
}
