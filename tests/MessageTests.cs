/*
 * Serializes each message type with a view id through RtmDataManipulator, deserializes the bytes
 * and serializes the result again, so a field lost on the way would change the bytes. Then checks
 * that null, too-short, unknown-type and truncated input all come back as null.
 */
using RtmMessages;
using Xunit;

/// <summary>
/// Every message the game sends turns into bytes and back, its view id kept.
/// </summary>
public class MessageTests
{
    [Fact]
    public void EveryMessageTypeRoundTripsWithItsViewId()
    {
        var traffic = TrafficCarList.Create();
        // Index 39 gets a non-default car, so the round trip below can show that a late slot of
        // the list survives.
        traffic.Cars[39] = new TrafficCar { CarId = 2, LaneIndex = 3, PositionZ = -120.5f };
        Message[] messages =
        {
            new Setup { IsReady = 1, Car = "MI" },
            new Info { Command = 2, Data = 1065353216 },
            new PlayerState { Time = 3.5f, PositionX = 1.5f, PositionZ = -150f, SteerAngle = -2f, States = 16 },
            new LicensePlate { Text = "ABC 123" },
            traffic,
            new StringMessage { Data1 = 1, Text = "red" },
        };

        foreach (var message in messages)
        {
            byte viewId = 0;
            var bytes = RtmDataManipulator.SerializeMessage(message, 7);
            var back = RtmDataManipulator.DeserializeMessage(bytes, ref viewId);

            Assert.Equal(7, viewId);
            Assert.Equal(message.GetType(), back.GetType());
            // Comparing the bytes instead of single fields covers every field of every message at
            // once.
            Assert.Equal(bytes, RtmDataManipulator.SerializeMessage(back, 7));
        }

        byte id = 0;
        // 255, the largest byte value, is used as the view id here.
        var list = (TrafficCarList)RtmDataManipulator.DeserializeMessage(RtmDataManipulator.SerializeMessage(traffic, 255), ref id);
        Assert.Equal(-120.5f, list.Cars[39].PositionZ);
        Assert.Equal("MI", ((Setup)RtmDataManipulator.DeserializeMessage(RtmDataManipulator.SerializeMessage(messages[0], 1), ref id)).Car);
    }

    [Fact]
    public void ShortUnknownOrTruncatedInputGivesNull()
    {
        // Starts at 9 so the asserts can see whether a failed call wrote to viewId.
        byte viewId = 9;
        Assert.Null(RtmDataManipulator.DeserializeMessage(null, ref viewId));
        Assert.Null(RtmDataManipulator.DeserializeMessage(new byte[] { 1 }, ref viewId));
        Assert.Equal(9, viewId);

        // Type 99 is unknown, yet viewId becomes 4: the second byte is read as the view id before
        // the type is rejected.
        Assert.Null(RtmDataManipulator.DeserializeMessage(new byte[] { 99, 4, 0, 0 }, ref viewId));
        Assert.Equal(4, viewId);

        var setup = RtmDataManipulator.SerializeMessage(new Setup { IsReady = 1, Car = "G6" }, 255);
        // Dropping the last byte of a valid Setup must fail instead of giving a partial message.
        Assert.Null(RtmDataManipulator.DeserializeMessage(setup[..^1], ref viewId));
    }
}
