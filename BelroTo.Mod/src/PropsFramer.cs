/*
 * Keeps one wireframe box entity per world prop, sized to the prop's blueprint bounding volume,
 * and colours the boxes through numbered colour channels. Update drops boxes of props that are no
 * longer valid and adds boxes for new ones, and UpdateProp does the same for one prop and makes
 * its box follow it. SetColor stores a colour per prop in a channel and paints the box, with
 * higher channels overriding lower ones; ResetColor clears channels. View shows or hides every
 * box, and boxes created later take the same visibility.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    class PropsFramer
    {
        readonly Dictionary<Prop, Entity> frames = new Dictionary<Prop, Entity>();
        private Mesh frameMesh;
        private Material frameMaterial;
        private bool _visible;
        public bool Visible { get { return _visible; } }
        /// <summary>
        /// Maps a channel number to the colour of each prop in that channel; the constructor path
        /// and every Update recreate it with an empty channel 0.
        /// </summary>
        private Dictionary<int, Dictionary<Prop, uint>> colorChannels = new Dictionary<int, Dictionary<Prop, uint>>() { { 0, new Dictionary<Prop, uint>() } };

        public PropsFramer()
        {
            frameMaterial = Assets.Get<Material>("/mod/x-misc/wireframe");
            frameMesh = Assets.GetCopy(Assets.Get<Mesh>("/mod/x-misc/guinea_cube/guinea_cube"));

            // Each vertex coordinate becomes 0 or 1, turning the cube into a unit box from the
            // origin to (1,1,1), which UpdateFrameScale then fits to a prop's bounds.
            for (int i = 0; i < frameMesh.Vertices.Count; i++)
            {
                var v = frameMesh.Vertices[i];
                v.Position.X = v.Position.X < 0 ? 0 : 1;
                v.Position.Y = v.Position.Y < 0 ? 0 : 1;
                v.Position.Z = v.Position.Z < 0 ? 0 : 1;
                frameMesh.Vertices[i] = v;
            }
            frameMesh.EndUpdate();
            Update();
        }

        public void Update()
        {
            var removeFromFrames = new List<Prop>();
            // Invalid props are collected first and removed after the loop, because removing from
            // a dictionary while enumerating it throws.
            foreach(var f in frames)
            {
                if(!f.Key.Valid)
                {
                    f.Value.Scene = null;
                    removeFromFrames.Add(f.Key);
                }
            }
            removeFromFrames.ForEach(x => frames.Remove(x));

            colorChannels = new Dictionary<int, Dictionary<Prop, uint>>() { { 0, new Dictionary<Prop, uint>() } };
            foreach (var p in World.Props) {
                if(!frames.ContainsKey(p)) {
                    AddPropFrame(p);
                }
            }
        }

        private void AddPropFrame(Prop prop)
        {
            Entity e = new Entity();
            Model model = SuperKludge.CreateModel(frameMesh, frameMaterial, 0xffffffff);

            e.AddModelInstance(model, Transform.Identity);
            // A blueprint that throws when asked for its bounds gets a fallback volume of -1 to 1.
            try
            {
                model.BoundingVolume = prop.Blueprint.VisualBoundingVolume;
                e.BoundingVolume = prop.Blueprint.VisualBoundingVolume;
            }
            catch(Exception ex)
            {
                model.BoundingVolume = new BoundingVolume(-1f, 1);
                e.BoundingVolume = new BoundingVolume(-1f, 1);
            }
            e.Position = prop.Position;
            e.Scene = World.Scene;

            Helper.SetVisible(e, _visible);
            
            frames.Add(prop, e);
            UpdateFrameScale(prop);
        }

        private void UpdateFrameScale(Prop prop)
        {
            if(!frames.ContainsKey(prop)) return;

            var e = frames[prop];
            BoundingVolume bv;
            try { bv = prop.Blueprint.VisualBoundingVolume; }
            catch (Exception) { bv = new BoundingVolume(-1f, 1); }
            var bvmin = bv.Min;
            var bvmax = bv.Max;

            // The box transform is built from the bounds' minimum and size, for example bounds
            // (-1,-2,0) to (1,2,3) give (-1,-2,0) and (2,4,3).
            Vector3 max, min;
            max = bvmax - bvmin;
            min = bvmin;

            Transform trans = new Transform(Quaternion.Identity, min, max);
            if (!trans.IsSane) trans = new Transform(Quaternion.Identity, new Vector3(-0.5f, -0.5f, -0.5f));
            e.SetModelInstanceTransform(0, trans);
        }

        public void View(bool visible)
        {
            _visible = visible;
            foreach (var f in frames)
                Helper.SetVisible(f.Value, visible);
        }

        /// <summary>
        /// A null prop only clears the channel, and only when reset is set. uint.MaxValue paints
        /// the box plain and drops the prop from the channel. Channels are then applied in
        /// ascending number, so the highest channel holding the prop decides its colour; a prop
        /// with no box runs Update instead of painting.
        /// </summary>
        public void SetColor(Prop prop, uint color, int channel, bool reset = false)
        {
            if (prop == null) {
                if (reset) ResetColor(channel);
                return;
            }

            //check color
            if (!colorChannels.ContainsKey(channel)) colorChannels[channel] = new Dictionary<Prop, uint>();
            var colors = colorChannels[channel];
            if (colors.ContainsKey(prop) && colors[prop] == color) {
                if (reset && colors.Count == 1) return;
                else if (reset) {
                    //remove all from channel, place this on it & quit
                    //the original problem: if channel 0 contains selected, 1 hover, if hover is removed, camera must regab the old selected color
                    ResetColor(channel);
                    SetColor(prop, color, channel);
                    return;
                }
            }

            if (reset) ResetColor(channel);
            colors[prop] = color;

            //highlight max can be shown as not highlighted at all
            if (color == uint.MaxValue) {
                if (frames.ContainsKey(prop)) Helper.SetColor(frames[prop], uint.MaxValue);
                colors.Remove(prop);
            }

            //apply color channels in index order, highest index wins
            foreach (var x in colorChannels.OrderBy(x => x.Key))
            {
                if (!frames.ContainsKey(prop)) {
                    Update();
                    break;
                } else if(x.Value.ContainsKey(prop)) {
                    Helper.SetColor(frames[prop], x.Value[prop]);
                }
            }
        }

        /// <summary>
        /// Channel -1 clears every channel. Cleared channels paint their boxes uint.MaxValue, and
        /// the other channels repaint their stored colours.
        /// </summary>
        public void ResetColor(int channel = -1)
        {
            foreach(var c in colorChannels.OrderBy(x => x.Key))
            {
                if(c.Key == channel || channel == -1)
                {
                    foreach (var d in c.Value) Helper.SetColor(frames[d.Key], uint.MaxValue);
                    c.Value.Clear();
                } else foreach (var d in c.Value) Helper.SetColor(frames[d.Key], d.Value);
            }
        }

        /// <summary>
        /// An invalid prop loses its box from the scene and its colours from every channel, and its
        /// frames entry stays until the next Update. redraw also recomputes the box scale from the
        /// blueprint bounds.
        /// </summary>
        public void UpdateProp(Prop prop, bool redraw = false)
        {
            if (prop == null) return;
            if(!prop.Valid) {
                if (frames.ContainsKey(prop)) frames[prop].Scene = null;
                foreach (var x in colorChannels) {
                    x.Value.Remove(prop);
                }
            } else if(!frames.ContainsKey(prop)) {
                AddPropFrame(prop);
            } else {
                frames[prop].Position = prop.Position;
                if(redraw) UpdateFrameScale(prop);
            }
        }
    }
}
