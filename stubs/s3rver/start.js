// Stands in for Backblaze B2 in the tests: starts s3rver, a local S3 server, on 127.0.0.1.
// Usage: node start.js <data folder> <bucket>. Prints "port <n>" once listening and stops when
// its standard input closes.
const S3rver = require('s3rver');

const [directory, bucket] = process.argv.slice(2);
new S3rver({
  address: '127.0.0.1',
  port: 0,
  directory,
  silent: true,
  configureBuckets: [{ name: bucket }],
})
  .run()
  .then(({ port }) => console.log(`port ${port}`));

process.stdin.on('end', () => process.exit(0));
process.stdin.resume();
