/*
 * Builds, inspects and displays render meshes. ShowMesh wraps a mesh in a one-part model on a new
 * entity in the world scene, and the Get* iterators walk a model's parts for one LOD.
 * CreatePlaneMesh and CreateCapsuleMeshShape generate geometry. CreateMeshForGeometry turns
 * triangle or convex physics shapes into meshes with averaged normals, and
 * ReplaceAttachmentWithBody uses it to swap an agent's model instance for a model built from a
 * body. Each generated mesh is finished with EndUpdate and its bounds recalculated before it is
 * returned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Logging;

namespace BelroTo.Mod {

    public static class MeshHelper {
        /// <summary>
        /// Creates an entity in World.Scene that shows the mesh with the material at the given
        /// asset path. A null position leaves the entity's default position; the cast unwraps the
        /// nullable. The model gets one LOD whose range vector spans 0 to float.MaxValue, and the
        /// mesh is added as its only part in LOD 0.
        /// </summary>
        public static Entity ShowMesh(this Mesh mesh, Transform? position = null, float scale = 1, string material = "/mod/x-misc/wireframe" ) {
            var entity = new Entity();
            if ( position != null ) {
                entity.Position = (Transform) position;
            }

            entity.Scene = World.Scene;

            var model = new Model();
            model.AddLod( new Vector2( 0, float.MaxValue ) );
            model.AddPart( 0, mesh, Assets.Get<Material>( material ), uint.MaxValue );
            model.EndUpdate( ModelUpdateFlags.UpdateBounds );

            entity.AddModelInstance( model, Transform.Identity );
            // Scale goes on model instance 0, the only one added above, and only when it differs
            // from 1, so the default keeps the identity transform.
            if ( scale != 1 ) {
                entity.SetModelInstanceTransform( 0, Transform.Identity.Scale( scale ) );
            }

            // Entity bounds are recomputed after the instance transform is final.
            entity.EndUpdate( EntityUpdateFlags.UpdateBounds );

            return entity;
        }

        /// <summary>
        /// Lazily yields each part's mesh for the given LOD. The part count is re-read on every
        /// step, and nothing runs until the sequence is enumerated.
        /// </summary>
        public static IEnumerable<Mesh> GetParts( this Model model, int lod ) {
            for ( var p = 0; p < model.GetPartCount( lod ); p++ ) {
                yield return model.GetMesh( lod, p );
            }
        }

        /// <summary>
        /// Same walk as GetParts, yielding materials in part order so the two sequences line up
        /// index by index.
        /// </summary>
        public static IEnumerable<Material> GetMaterials( this Model model, int lod ) {
            for ( var p = 0; p < model.GetPartCount( lod ); p++ ) {
                yield return model.GetMaterial( lod, p );
            }
        }

        /// <summary>
        /// Pairs each part's mesh and material for one LOD, LOD 0 by default. With copy set, the
        /// mesh comes from Assets.GetCopy of the part's mesh instead of the model's own reference.
        /// </summary>
        public static IEnumerable<Tuple<Mesh, Material>> GetMeshesAndMaterials( this Model model, int lod = 0, bool copy = false ) {
            for ( var p = 0; p < model.GetPartCount( lod ); p++ ) {
                var mesh = copy ? Assets.GetCopy<Mesh>( model.GetMesh( lod, p ) ) : model.GetMesh( lod, p );
                yield return new Tuple<Mesh, Material>( mesh, model.GetMaterial( lod, p ) );
            }
        }

        /// <summary>
        /// Shared by the mesh factories below to log one debug line per mesh they build.
        /// </summary>
        static EpicLogger _logger = new EpicLogger(typeof(MeshHelper));
        
        /// <summary>
        /// Builds a two-triangle quad. X spans from lowerLeftCorner.X to upperRightCorner.X, while
        /// Y and Z come together from one corner per edge, so the top edge takes upperRightCorner's
        /// Y and Z and the bottom edge lowerLeftCorner's, which lets the plane tilt. uv is how many
        /// times the texture repeats across each side: uv = 2 maps U and V from 0 to 2. No normals
        /// are set.
        /// </summary>
        public static Mesh CreatePlaneMesh( Vector3 lowerLeftCorner, Vector3 upperRightCorner, float uv = 1 ) {
            var mesh = new Mesh();
            
            _logger.Debug("Created mesh: Create plane mesh");
            
            // Vertex 0 is top-left, 1 top-right, 2 bottom-right and 3 bottom-left.
            mesh.Vertices.Add( new MeshVertex {
                Position = new Vector3( lowerLeftCorner.X, upperRightCorner.Y, upperRightCorner.Z ),
                UV = new Vector2( 0, 0 )
            } );
            mesh.Vertices.Add( new MeshVertex {
                Position = new Vector3( upperRightCorner.X, upperRightCorner.Y, upperRightCorner.Z ),
                UV = new Vector2( uv, 0 )
            } );
            mesh.Vertices.Add( new MeshVertex {
                Position = new Vector3( upperRightCorner.X, lowerLeftCorner.Y, lowerLeftCorner.Z ),
                UV = new Vector2( uv, uv )
            } );
            mesh.Vertices.Add( new MeshVertex {
                Position = new Vector3( lowerLeftCorner.X, lowerLeftCorner.Y, lowerLeftCorner.Z ),
                UV = new Vector2( 0, uv )
            } );

            // Both triangles share the 0–2 diagonal: (2,1,0) covers the top-right half and (0,3,2)
            // the bottom-left half, with the same winding.
            mesh.Indices.AddRange( new uint[] { 2, 1, 0,
                                                0, 3, 2 } );

            mesh.EndUpdate( MeshUpdateFlags.UpdateBounds );
            return mesh;
        }

        /// <summary>
        /// Builds a capsule between pointA and pointB with the given radius and a single vertex
        /// color. Side vertices and flat caps are laid out in a local frame with the axis along Z,
        /// from 0 at pointA to overalLength at pointB, then moved into place through f. When
        /// flatCaps is false, two hemispheres are appended instead, computed directly in the
        /// frame's parent space. numSegments sets the vertices per ring.
        /// </summary>
        public static Mesh CreateCapsuleMeshShape( Vector3 pointA, Vector3 pointB, float radius, uint color, bool flatCaps = true, int numSegments = 10 ) {
            var mesh = new Mesh();
            
            _logger.Debug("Created mesh: Create capsule mesh");
            
            // f sits at pointA with its up axis turned toward pointB; ParentPos and ParentDir
            // later map local coordinates through it.
            Transform f = new Transform( pointA ).FaceUp( pointB - pointA );
            float overalLength = ( pointB - pointA ).Length();


            // Cap layout: vertex 0 is the bottom centre, 1..numSegments the bottom ring,
            // numSegments+1 the top centre, and the next numSegments the top ring. With 10
            // segments that is 0, 1–10, 11 and 12–21.
            if ( flatCaps ) {
                mesh.Vertices.Add( new MeshVertex {
                    Position = Vector3.Zero,
                    Normal = -Vector3.Up,
                    UV = new Vector2( 0.5f, 0.5f ),
                    Color = color
                } );

                for ( var i = 1; i <= numSegments; i++ ) {
                    // Starting at i = 1 puts the first ring vertex one step past angle 0 and the
                    // last at exactly 2π, which coincides with angle 0. The fan indices below rely
                    // on this 1-based order.
                    float angle = (float) i / numSegments * Mathf.TwoPi;
                    float x = Mathf.Cos( angle );
                    float y = Mathf.Sin( angle );

                    mesh.Vertices.Add( new MeshVertex {
                        Position = new Vector3( x * radius, y * radius, 0 ),
                        Normal = -Vector3.Up,
                        UV = new Vector2( x * 0.5f + 0.5f, y * 0.5f + 0.5f ),
                        Color = color
                    } );
                }

                mesh.Vertices.Add( new MeshVertex {
                    Position = new Vector3( 0, 0, overalLength ),
                    Normal = Vector3.Up,
                    UV = new Vector2( 0.5f, 0.5f ),
                    Color = color
                } );

                for ( var i = 1; i <= numSegments; i++ ) {
                    float angle = (float) i / numSegments * Mathf.TwoPi;
                    float x = Mathf.Cos( angle );
                    float y = Mathf.Sin( angle );

                    mesh.Vertices.Add( new MeshVertex {
                        Position = new Vector3( x * radius, y * radius, overalLength ),
                        Normal = Vector3.Up,
                        UV = new Vector2( x * 0.5f + 0.5f, y * 0.5f + 0.5f ),
                        Color = color
                    } );
                }
            }


            // Side vertices start here: at 2·numSegments+2 with flat caps (22 for 10 segments),
            // otherwise at 0.
            uint middleVerticesOffset = (uint) mesh.VertexCount;

            // The loop runs numSegments+1 times, so the last pair repeats the first position with
            // v = 1 and the seam gets its own UVs. Each pair is a top vertex at an even offset
            // followed by a bottom one at an odd offset.
            for ( var j = 0; j <= numSegments; j++ ) {
                float v = (float) j / numSegments;
                float angle = v * Mathf.TwoPi;
                float x = Mathf.Cos( angle );
                float y = Mathf.Sin( angle );

                mesh.Vertices.Add( new MeshVertex {
                    Position = new Vector3( x * radius, y * radius, overalLength ),
                    Normal = new Vector3( x, y, 0 ),
                    UV = new Vector2( v, 1f ),
                    Color = color
                } );

                mesh.Vertices.Add( new MeshVertex {
                    Position = new Vector3( x * radius, y * radius, 0 ),
                    Normal = new Vector3( x, y, 0 ),
                    UV = new Vector2( v, 0f ),
                    Color = color
                } );
            }

            // Copy the first two vertices to the end of the buffer, so we get proper uv effects, instead of backward interpolation etc.
            mesh.Vertices.Add( mesh.Vertices[(int) middleVerticesOffset] );
            mesh.Vertices.Add( mesh.Vertices[(int) middleVerticesOffset + 1] );


            // Rotate all of the vertices so the capsule is facing the selected directions
            for ( int i = 0; i < mesh.VertexCount; i++ ) {
                // Only the vertices added so far are transformed; the hemisphere vertices added
                // later are computed in parent space through f directly.
                mesh.Vertices[i] = new MeshVertex {
                    Position = f.ParentPos( mesh.Vertices[i].Position ),
                    Normal = f.ParentDir( mesh.Vertices[i].Normal ),
                    UV = mesh.Vertices[i].UV,
                    Color = mesh.Vertices[i].Color
                };
            }



            // Caps Indices

            uint firstIndexQueryIndex = 0;
            // secondIndexQueryIndex is the top cap's centre vertex, numSegments+1.
            uint secondIndexQueryIndex = (uint) ( numSegments + 1 );

            if ( flatCaps ) {
                // Bottom fan: triangles (0, k+2, k+1) for k from 0 to numSegments−2, i.e. (0,2,1),
                // (0,3,2) and so on, up to (0,10,9) for 10 segments.
                for ( var i = 1; i < numSegments; ++i ) {
                    mesh.Indices.Add( 0 );
                    mesh.Indices.Add( firstIndexQueryIndex + 2 );
                    mesh.Indices.Add( firstIndexQueryIndex + 1 );

                    ++firstIndexQueryIndex;
                }

                // Last triangle
                mesh.Indices.Add( 0 );
                // Closes the bottom fan with (0, 1, numSegments), because firstIndexQueryIndex is
                // now numSegments−1. Adding 2 then moves it to numSegments+1, the top centre.
                mesh.Indices.Add( 1 );
                mesh.Indices.Add( firstIndexQueryIndex + 1 );
                firstIndexQueryIndex += 2;


                // The top fan puts the centre in the middle slot, (k+2, centre, k+1), reversing
                // the bottom fan's winding to match its opposite normal.
                for ( var i = 1; i < numSegments; ++i ) {
                    mesh.Indices.Add( firstIndexQueryIndex + 2 );
                    mesh.Indices.Add( secondIndexQueryIndex );
                    mesh.Indices.Add( firstIndexQueryIndex + 1 );

                    ++firstIndexQueryIndex;
                }

                // Last triangle
                mesh.Indices.Add( secondIndexQueryIndex + 1 );
                // Closes the top fan with (numSegments+2, centre, 2·numSegments+1). After adding
                // 2, firstIndexQueryIndex equals middleVerticesOffset, so the side loop starts at
                // the first side vertex in both cap modes.
                mesh.Indices.Add( secondIndexQueryIndex );
                mesh.Indices.Add( firstIndexQueryIndex + 1 );
                firstIndexQueryIndex += 2;
            }



            // Side Indices

            for ( int i = 0; i < numSegments; ++i ) {
                // Each segment makes a quad from the pair at k and the pair at k+2: triangles
                // (k+2, k, k+1) and (k+2, k+1, k+3). It then advances by one pair.
                mesh.Indices.Add( firstIndexQueryIndex + 2 );
                mesh.Indices.Add( firstIndexQueryIndex );
                mesh.Indices.Add( firstIndexQueryIndex + 1 );


                ++firstIndexQueryIndex; 
                mesh.Indices.Add( firstIndexQueryIndex + 1 );
                mesh.Indices.Add( firstIndexQueryIndex );
                mesh.Indices.Add( firstIndexQueryIndex + 2 );
                ++firstIndexQueryIndex; 
            }



            // Hemisphere Indices

            if ( !flatCaps ) {
                firstIndexQueryIndex = (uint) mesh.VertexCount; // because all the verts are residing at the end of the buffer from the previous operations


                // Finally add the half spheres at both sides of the line


                // Just move the origin to the other point, because the distance
                // variable has already been calculated.
                f = f.ReplaceTranslation( pointB );

                // angleIncrement steps the latitude by π/numSegments, and angleIncrement2 steps
                // the longitude by 2π/numSegments.
                float angleIncrement = Mathf.Pi / numSegments;
                float angleIncrement2 = angleIncrement * 2;

                // Rows run from 0 to numSegments/2 using integer division. Row 0 is the pole (ring
                // radius sin 0 = 0, height cos 0 = 1), and for an even count the last row lies on
                // the equator. With 9 segments the last row is 4, at 80°, so the hemisphere stops
                // short of the equator.
                for ( var verticalSegment = 0; verticalSegment <= numSegments / 2; verticalSegment++ ) {
                    float angle1 = verticalSegment * angleIncrement;
                    float v0 = Mathf.Sin( angle1 );
                    float v1 = Mathf.Cos( angle1 );


                    // Each row has numSegments+1 vertices; the last repeats the first position
                    // with its own U.
                    for ( var circularSegment = 0; circularSegment <= numSegments; circularSegment++ ) {
                        float angle2 = circularSegment * angleIncrement2;
                        float v2 = v0 * Mathf.Cos( angle2 );
                        float v3 = v0 * Mathf.Sin( angle2 );

                        // v0 is the ring radius and v1 the height along the frame's axis. Both are
                        // scaled by radius and mapped through f, so no later transform pass is
                        // needed.
                        Vector3 r = f.ParentPos( new Vector3( v2, v3, v1 ) * radius );
                        Vector3 n = f.ParentDir( new Vector3( v2, v3, v1 ).Normalize() );
                        // U runs from 1 down to 0 around the ring. V is row/numSegments, reaching
                        // 0.5 at the equator for even counts.
                        Vector2 uv = new Vector2( 1.0f - (float) circularSegment / numSegments, (float) verticalSegment / numSegments );

                        mesh.Vertices.Add( new MeshVertex {
                            Position = r,
                            Normal = n,
                            UV = uv,
                            Color = color
                        } );


                        // Every row except the last emits two triangles from the current vertex,
                        // its successor, and the vertices numSegments and numSegments+1 further
                        // on. Those can be vertices the loop has not added yet; they are all added
                        // before the mesh is finished.
                        if ( verticalSegment != numSegments / 2 ) {
                            mesh.Indices.Add( (uint) ( firstIndexQueryIndex + numSegments + 1 ) );
                            mesh.Indices.Add( firstIndexQueryIndex );
                            mesh.Indices.Add( (uint) ( firstIndexQueryIndex + numSegments ) );


                            mesh.Indices.Add( (uint) ( firstIndexQueryIndex + numSegments + 1 ) );
                            mesh.Indices.Add( firstIndexQueryIndex + 1 );
                            mesh.Indices.Add( firstIndexQueryIndex );
                            ++firstIndexQueryIndex;
                        }
                    }
                }



                // The other half sphere
                firstIndexQueryIndex = (uint) mesh.VertexCount; // because all the verts are residing at the end of the buffer from the previous operations

                // Just move the origin to the other point, because the distance
                // variable has already been calculated.

                f = f.RotateRight( MathHelper.Rad180Degrees );
                // For the cap at pointA, the frame is turned by 180 degrees with RotateRight and
                // then moved to pointA.
                f = f.ReplaceTranslation( pointA );

                for ( var verticalSegment = 0; verticalSegment <= numSegments / 2; verticalSegment++ ) {
                    float angle1 = verticalSegment * angleIncrement;
                    float v0 = Mathf.Sin( angle1 );
                    float v1 = Mathf.Cos( angle1 );


                    for ( var circularSegment = 0; circularSegment <= numSegments; circularSegment++ ) {
                        float angle2 = circularSegment * angleIncrement2;
                        float v2 = v0 * Mathf.Cos( angle2 );
                        float v3 = v0 * Mathf.Sin( angle2 );

                        Vector3 r = f.ParentPos( new Vector3( v2, v3, v1 ) * radius );
                        Vector3 n = f.ParentDir( new Vector3( v2, v3, v1 ).Normalize() );
                        Vector2 uv = new Vector2( 1.0f - (float) circularSegment / numSegments, (float) verticalSegment / numSegments );

                        mesh.Vertices.Add( new MeshVertex {
                            Position = r,
                            Normal = n,
                            UV = uv,
                            Color = color
                        } );


                        if ( verticalSegment != numSegments / 2 ) {
                            // Same stitching as the first hemisphere, with the last two indices of
                            // each triangle swapped, which reverses the winding.
                            mesh.Indices.Add( (uint) ( firstIndexQueryIndex + numSegments + 1 ) );
                            mesh.Indices.Add( (uint) ( firstIndexQueryIndex + numSegments ) );
                            mesh.Indices.Add( firstIndexQueryIndex );


                            mesh.Indices.Add( (uint) ( firstIndexQueryIndex + numSegments + 1 ) );
                            mesh.Indices.Add( firstIndexQueryIndex );
                            mesh.Indices.Add( firstIndexQueryIndex + 1 );
                            ++firstIndexQueryIndex;
                        }
                    }
                }
            }

            // Bounds are updated once, after the index passes and any hemispheres.
            mesh.EndUpdate( MeshUpdateFlags.UpdateBounds );
            return mesh;
        }

        /// <summary>
        /// Looks up the agent's model instance and body instance by id and replaces the instance's
        /// model with one built from the body. Each body part's shape geometry becomes a mesh via
        /// CreateMeshForGeometry and is added as a part with the /core/default material.
        /// </summary>
        public static void ReplaceAttachmentWithBody( Agent agent, EntityModelId modelId, EntityBodyId bodyId, int bone ) {
            var modelInstance = agent.Entity.FindModelInstance( modelId );
            var bodyInstance = agent.Entity.FindBodyInstance( bodyId );
            var body = agent.Entity.GetBodyInstanceBody( bodyInstance );

            var model = new Model();
            for ( var p = 0; p < body.PartCount; ++p ) {
                var mesh = CreateMeshForGeometry( body.GetShape( p ).Geometry );

                model.AddLod( new Vector2( 0.0f, float.MaxValue ) );
                model.AddPart( 0, mesh, Assets.Get<Material>( "/core/default" ), uint.MaxValue );
            }

            agent.Entity.SetModelInstanceModel( modelInstance, model );
        }

        /// <summary>
        /// Converts triangle-mesh or convex-mesh geometry into a render mesh; any other geometry
        /// type leaves vertices null and the method returns null. Positions and face vertex triples
        /// are copied, color is set to uint.MaxValue, UVs are left at their defaults, and normals
        /// are rebuilt from the faces below.
        /// </summary>
        public static Mesh CreateMeshForGeometry( Geometry geometry ) {
            MeshVertex[] vertices = null;
            uint[] indices = null;

            if ( geometry is TriangleMeshGeometry ) {
                var tmGeometry = (TriangleMeshGeometry) geometry;
                var tmGeometryVerts = new TriangleMeshGeometryVertex[tmGeometry.VertexCount];
                var tmGeometryFaces = new TriangleMeshGeometryFace[tmGeometry.FaceCount];
                // The buffers are sized from the counts first and filled starting at index 0.
                tmGeometry.GetVertices( 0, tmGeometry.VertexCount, tmGeometryVerts, 0 );
                tmGeometry.GetFaces( 0, tmGeometry.FaceCount, tmGeometryFaces, 0 );


                vertices = new MeshVertex[tmGeometryVerts.Length];
                indices = new uint[tmGeometryFaces.Length * 3];


                for ( int i = 0; i < tmGeometryVerts.Length; i++ ) {
                    vertices[i].Position = tmGeometryVerts[i].Position;
                    vertices[i].Normal = Vector3.Up;
                    vertices[i].Color = uint.MaxValue;
                }


                for ( int i = 0; i < tmGeometryFaces.Length; i++ ) {
                    indices[i * 3] = tmGeometryFaces[i].Vertex0;
                    indices[i * 3 + 1] = tmGeometryFaces[i].Vertex1;
                    indices[i * 3 + 2] = tmGeometryFaces[i].Vertex2;
                }

            }
            else if ( geometry is ConvexMeshGeometry ) {
                var cmGeometry = (ConvexMeshGeometry) geometry;
                var cmGeometryVerts = new ConvexMeshGeometryVertex[cmGeometry.VertexCount];
                var cmGeometryFaces = new ConvexMeshGeometryFace[cmGeometry.FaceCount];
                cmGeometry.GetVertices( 0, cmGeometry.VertexCount, cmGeometryVerts, 0 );
                cmGeometry.GetFaces( 0, cmGeometry.FaceCount, cmGeometryFaces, 0 );

                vertices = new MeshVertex[cmGeometryVerts.Length];
                indices = new uint[cmGeometryFaces.Length * 3];


                for ( int i = 0; i < cmGeometryVerts.Length; i++ ) {
                    vertices[i].Position = cmGeometryVerts[i].Position;
                    vertices[i].Normal = Vector3.Up;
                    vertices[i].Color = uint.MaxValue;
                }


                for ( int i = 0; i < cmGeometryFaces.Length; i++ ) {
                    indices[i * 3] = cmGeometryFaces[i].Vertex0;
                    indices[i * 3 + 1] = cmGeometryFaces[i].Vertex1;
                    indices[i * 3 + 2] = cmGeometryFaces[i].Vertex2;
                }

            }


            if ( vertices != null ) {
                // One normal per face, indexed by the triangle's first index divided by 3.
                var faceNormals = new Vector3[indices.Length / 3];

                for ( int i = 0; i < indices.Length; i += 3 ) {

                    uint index0 = indices[i];
                    uint index1 = indices[i + 1];
                    uint index2 = indices[i + 2];

                    Vector3 v0 = vertices[index0].Position;
                    Vector3 v1 = vertices[index1].Position;
                    Vector3 v2 = vertices[index2].Position;

                    // The face normal is the normalized cross product of two edges, so it follows
                    // the winding: (0,0,0), (1,0,0), (0,1,0) gives (0,0,1).
                    faceNormals[i / 3] = ( ( v1 - v0 ).Cross( v2 - v0 ) ).Normalize();
                }


                // Normals are zeroed so the Up values set during copying do not bias the sums.
                for ( int i = 0; i < vertices.Length; i++ ) {
                    vertices[i].Normal = Vector3.Zero;
                }


                // Each vertex sums the unit normals of every face that uses it, so adjacent faces
                // count equally regardless of their area.
                for ( int i = 0; i < indices.Length; i += 3 ) {
                    uint index0 = indices[i];
                    uint index1 = indices[i + 1];
                    uint index2 = indices[i + 2];

                    vertices[index0].Normal += faceNormals[i / 3];
                    vertices[index1].Normal += faceNormals[i / 3];
                    vertices[index2].Normal += faceNormals[i / 3];
                }

                for ( int i = 0; i < vertices.Length; i++ ) {
                    // A near-zero sum, from a vertex no face uses or from opposing faces
                    // cancelling out, falls back to Up instead of being normalized.
                    if ( vertices[i].Normal.LengthSqr() <= float.Epsilon ) {
                        vertices[i].Normal = Vector3.Up;
                    }
                    else {
                        vertices[i].Normal = vertices[i].Normal.Normalize();
                    }
                }

                var mesh = new Mesh();
                
                _logger.Debug("Created mesh: Create mesh for geometry");
                
                mesh.ReplaceVertices( vertices );
                mesh.ReplaceIndices( indices );
                // The vertex and index flags are included because both buffers were replaced
                // wholesale.
                mesh.EndUpdate( MeshUpdateFlags.UpdateBounds | MeshUpdateFlags.UpdateIndices | MeshUpdateFlags.UpdateVertices );

                return mesh;
            }

            return null;
        }
    }
}
