using System;
using System.Linq;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Menu;
using Xunit;

namespace Client.Tests.Predefine
{
    public class MenuAndChannelTests
    {
        [Fact]
        public void ChannelsAndWidgetsEachHaveTheirOwnNumberAndAnItemLiesInItsGroupsRange()
        {
            // The event platform keys a channel by the member's name, the menu manager a widget by
            // its value: two names on one number would be one channel, one widget.
            foreach (var type in new[] { typeof(EventPlatformChannelEnum), typeof(MenuGroupItems), typeof(MenuGroup) })
            {
                var values = Enum.GetValues(type).Cast<int>().ToList();
                Assert.Equal(values.Count, values.Distinct().Count());
            }

            // 035 registers the flash order box as group and item 2000, 018 the realtime fund as
            // item 90011: the members their openers send.
            Assert.Equal(MenuGroupItems.ItemOrder_FlashOrders, (MenuGroupItems)2000);
            Assert.Equal(MenuGroup.MenuGroup_Order, (MenuGroup)2000);
            Assert.Equal(MenuGroupItems.ItemWidget_RealTimeFund, (MenuGroupItems)90011);

            var groups = Enum.GetValues(typeof(MenuGroup)).Cast<int>().ToList();
            foreach (MenuGroupItems item in Enum.GetValues(typeof(MenuGroupItems)))
            {
                // None and the title and mask region names (99000 on) are not menu items.
                if (item != MenuGroupItems.None && (int)item < 99000)
                {
                    Assert.Contains((int)item / 1000 * 1000, groups);
                }
            }
        }
    }
}
